/*
 * Declares the booking-status lookup service. All of its behaviour comes from the shared
 * system-lookup base over the clinic database and mapper.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusModel;
using HealthyPlusModel.BookingSection;

namespace ClinicService.BookingSection
{
    public interface IBookingStatusService : IBaseSystemLookupService<BookingStatus, BookingStatusViewModel>
    {
    }
    public class BookingStatusService(ClinicDbContext db, IMapper mapper) : BaseSystemLookupService<BookingStatus, BookingStatusViewModel>(db, mapper), IBookingStatusService
    {
    }
}
