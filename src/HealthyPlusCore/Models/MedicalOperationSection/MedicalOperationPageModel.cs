using HealthyPlusCore.Models.PatientSection;

namespace HealthyPlusCore.Models.MedicalOperationSection
{
    public abstract class MedicalOperationPageModel
    {
        public MedicalOperationViewModel MedicalOperation { get; set; }
    }

    /// <summary>
    /// A medical record page as the client sees it: the record, its follow-up visits, the ids of
    /// visits removed on save and the patient's files.
    /// </summary>
    public abstract class MedicalOperationPageModel<TVisit> : MedicalOperationPageModel
    {
        public List<TVisit> Followup { get; set; }
        public List<int> Followup_Deleted { get; set; }
        public List<PatientFileViewModel> PatientFiles { get; set; }
    }
}
