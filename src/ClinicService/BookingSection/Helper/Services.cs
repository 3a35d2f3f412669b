namespace ClinicService.BookingSection.Helper
{
    public interface IBookingHelper { }
    public class BookingHelper : IBookingHelper { }
}
