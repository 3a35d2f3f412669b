namespace ClinicModel.OperationRecordSection.Prescription
{
    public class OperationRecordPrescriptionItemViewModel { }
}
