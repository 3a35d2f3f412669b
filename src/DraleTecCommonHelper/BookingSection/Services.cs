/*
 * Declares an empty booking helper interface and an empty class that implements it.
 */
namespace DraleTecCommonHelper.BookingSection
{
    public interface IBookingCommonHelper { }
    public class BookingCommonHelper : IBookingCommonHelper { }
}
