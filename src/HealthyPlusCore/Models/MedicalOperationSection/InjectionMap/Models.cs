namespace HealthyPlusCore.Models.MedicalOperationSection.InjectionMap
{
    public class PatientInjectionMarkSearchModel { }
    public class SaveDietHistoryBodyZonesModel { }
    public class SavePatientInjectionMarksModel { }
}
