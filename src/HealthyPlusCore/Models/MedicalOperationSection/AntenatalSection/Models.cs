using HealthyPlusCore.Models.MedicalOperationSection;

namespace HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection
{
    public class MP_AntenatalCareVisitViewModel { }
    public class MP_AntenatalCarePageModel : MedicalOperationPageModel<MP_AntenatalCareVisitViewModel> { }
}
