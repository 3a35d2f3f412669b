/*
 * View model for a booking status lookup row.
 */
namespace HealthyPlusCore.Models.BookingSection
{
    public class BookingStatusViewModel
    {
        public int BookingStatusId { get; set; }
        public string Name { get; set; }
    }
}
