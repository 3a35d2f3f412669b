using HealthyPlusCore.Enums;

namespace HealthyPlusModel.ClinicSection
{
    public class Clinic
    {
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicBank
    {
        public int ClinicBankId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicBranch
    {
        public int ClinicBranchId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class ClinicConfig
    {
        public int ClinicConfigId { get; set; }
        public int ClinicId { get; set; }
        public ClinicConfigTypeEnum ConfigType { get; set; }
        public string Value { get; set; }
    }
    public class ClinicBranchOperationBalance { }
    public class ClinicMoneyTransaction { }
    public class ClinicRoom { }
    public class ClinicStock { }
}
