using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;

namespace HealthyPlusModel.OperationRecordSection
{
    public class OperationRecord
    {
        public Patient Patient { get; set; }
        public Company Company { get; set; }
    }
    public class OperationRecordConsumable { }
    public class OperationRecordDiscountReason
    {
        public int OperationRecordDiscountReasonId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class OperationRecordDrug { }
    public class OperationRecordReceipt { }
    public class ReturnedOperationRecordReceipt { }
}
