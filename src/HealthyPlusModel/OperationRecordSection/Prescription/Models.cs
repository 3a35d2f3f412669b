namespace HealthyPlusModel.OperationRecordSection.Prescription
{
    public class OperationRecordPrescription { }
    public class OperationRecordPrescriptionItem { }
    public class PrescriptionDrug { }
}
