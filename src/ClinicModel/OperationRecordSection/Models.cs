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
    public class OperationRecordPrescriptionViewModel { }
    public class OperationRecordReceiptViewModel { }
    public class OperationRecordSearchModel { }
    public class OperationRecordStatisticsSearchModel { }
    public class OperationRecordSummerySearchModel { }
    public class OperationRecordViewModel
    {
        public int? PatientCompanyId { get; set; }
    }
    public class PrescriptionDrugViewModel { }
    public class PrescriptionTemplateViewModel { }
    public class ReturnedOperationRecordReceiptViewModel { }
    public class ScheduleOperationFollowUpMessageModel { }
}
