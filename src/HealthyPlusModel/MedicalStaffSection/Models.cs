using HealthyPlusModel.OperationSection;

namespace HealthyPlusModel.MedicalStaffSection
{
    public class Doctor
    {
        public int DoctorId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class DoctorMoneyTransaction { }
    public class DoctorOperationRatio
    {
        public Operation Operation { get; set; }
        public OperationCategory OperationCategory { get; set; }
    }
    public class DoctorOperationTime { }
    public class DoctorWorkingTime { }
    public class DoctorWorkingTimeException { }
    public class Nurse { }
    public class SV_DoctorMoneyTransaction { }
}
