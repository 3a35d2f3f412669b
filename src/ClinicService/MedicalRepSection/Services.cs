namespace ClinicService.MedicalRepSection
{
    public interface IDoctorRepVisitTimeService { }
    public interface IMedicalRepBookingService { }
    public interface IMedicalRepService { }
    public interface IMedicalRepVisitSettingsService { }
    public interface IPromotionalCompanyService { }
    public class DoctorRepVisitTimeService : IDoctorRepVisitTimeService { }
    public class MedicalRepBookingService : IMedicalRepBookingService { }
    public class MedicalRepService : IMedicalRepService { }
    public class MedicalRepVisitSettingsService : IMedicalRepVisitSettingsService { }
    public class PromotionalCompanyService : IPromotionalCompanyService { }
}
