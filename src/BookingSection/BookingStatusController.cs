/*
 * Declares no members of its own. All booking status lookup behaviour comes from the generic
 * system lookup base controller.
 */
using ClinicService.BookingSection;
using HealthyPlusCore.Models.BookingSection;
using HealthyPlusModel.BookingSection;

namespace ClinicServer.Controllers.BookingSection
{
    public class BookingStatusController(IBookingStatusService service) : ApiBaseSystemLookupController<BookingStatus, BookingStatusViewModel, IBookingStatusService>(service)
    {
    }
}
