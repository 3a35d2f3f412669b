using HealthyPlusModel.MedicalOperationSection;

namespace HealthyPlusModel.MedicalOperationSection.AntenatalSection
{
    public class MP_AntenatalCare : MedicalOperationPage { }
    public class MP_AntenatalCareVisit : MedicalOperationPage { }
}
