namespace HealthyPlusModel.BookingSection
{
    public class Booking { }
    public class BookingStatus
    {
        public int BookingStatusId { get; set; }
        public string Name { get; set; }
    }
}
