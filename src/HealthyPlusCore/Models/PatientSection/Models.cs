namespace HealthyPlusCore.Models.PatientSection
{
    public class InactivePatientSearchModel { }
    public class PatientSearchModel { }
    public class PatientSummarySearchModel { }
}
