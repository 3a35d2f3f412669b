using ClinicModel.OperationRecordSection.Prescription;

namespace ClinicModel.OperationRecordSection
{
    public class OperationFollowUpMessageTemplateViewModel { }
    public class OperationRecordConsumableSearchModel { }
    public class OperationRecordConsumableViewModel { }
    public class OperationRecordDiscountReasonViewModel
    {
        public int OperationRecordDiscountReasonId { get; set; }
        public string Name { get; set; }
    }
    public class OperationRecordDrugViewModel { }
    public class OperationRecordPrescriptionViewModel
    {
        public int OperationRecordId { get; set; }
        public string Notes { get; set; }
        public List<OperationRecordPrescriptionItemViewModel> Items { get; set; } = new();
    }
    public class OperationRecordReceiptViewModel { }
    public class OperationRecordSearchModel { }
    public class OperationRecordStatisticsSearchModel { }
    public class OperationRecordSummerySearchModel { }
    public class OperationRecordViewModel
    {
        public int? PatientCompanyId { get; set; }
    }
    public class PrescriptionDrugViewModel
    {
        public int PrescriptionDrugId { get; set; }
        public string Name { get; set; }
        public string Form { get; set; }
        public string Strength { get; set; }
    }
    public class PrescriptionTemplateViewModel
    {
        public int PrescriptionTemplateId { get; set; }
        public string Name { get; set; }
        public List<PrescriptionTemplateItemViewModel> Items { get; set; } = new();
    }
    public class ReturnedOperationRecordReceiptViewModel { }
    public class ScheduleOperationFollowUpMessageModel { }
}
