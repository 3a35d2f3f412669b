using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.PatientSection.Lookup;

namespace HealthyPlusModel.OperationRecordSection
{
    public class OperationRecord
    {
        public int OperationRecordId { get; set; }
        public int ClinicId { get; set; }
        public int ClinicBranchId { get; set; }
        public int PatientId { get; set; }
        public Patient Patient { get; set; }
        public int OperationId { get; set; }
        public Operation Operation { get; set; }
        public int? DoctorId { get; set; }
        public int? CompanyId { get; set; }
        public Company Company { get; set; }
        public DateTime Date { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public decimal DoctorRatio { get; set; }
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
