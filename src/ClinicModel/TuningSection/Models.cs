namespace ClinicModel.TuningSection
{
    public class BloodTypeViewModel { }
    public class CountryViewModel { }
    public class HeardAboutUsViewModel { }
    public class IPInfoModel { }
    public class MaritalStatusViewModel { }
    public class StateViewModel { }
    public class TownViewModel { }
    public class TownshipViewModel { }
}
