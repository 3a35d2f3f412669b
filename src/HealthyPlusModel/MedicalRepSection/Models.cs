namespace HealthyPlusModel.MedicalRepSection
{
    public class DoctorRepVisitTime { }
    public class MedicalRep { }
    public class MedicalRepBooking { }
    public class MedicalRepVisitSettings { }
    public class PromotionalCompany { }
}
