namespace ClinicModel.BookingSection
{
    public class BookingSearchModel { }
    public class BookingViewModel { }
}
