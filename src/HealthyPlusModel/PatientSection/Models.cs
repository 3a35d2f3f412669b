using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ClinicUserSection;

namespace HealthyPlusModel.PatientSection
{
    public class Patient
    {
        public int PatientId { get; set; }
        public int ClinicId { get; set; }
        public string FullName { get; set; }
        public int? CompanyId { get; set; }
    }
    public class PatientFile { }
    public class PatientMoneyTransaction { }
    public class PatientNote
    {
        public Clinic Clinic { get; set; }
        public Patient Patient { get; set; }
        public ClinicUser Created { get; set; }
        public ClinicUser Modified { get; set; }
    }
    public class PatientVisaType
    {
        public int PatientVisaTypeId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ReceptionNote
    {
        public Clinic Clinic { get; set; }
        public Patient Patient { get; set; }
        public ClinicUser Created { get; set; }
        public ClinicUser Modified { get; set; }
    }
}
