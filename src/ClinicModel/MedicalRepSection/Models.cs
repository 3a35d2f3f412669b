namespace ClinicModel.MedicalRepSection
{
    public class DoctorRepVisitTimeViewModel { }
    public class MedicalRepBookingSearchModel { }
    public class MedicalRepBookingViewModel { }
    public class MedicalRepSearchModel { }
    public class MedicalRepViewModel { }
    public class MedicalRepVisitSettingsViewModel { }
    public class PromotionalCompanySearchModel { }
    public class PromotionalCompanyViewModel { }
}
