namespace ClinicService.OperationRecordSection.Prescription
{
    public interface IOperationRecordPrescriptionService { }
    public interface IPrescriptionDrugService { }
    public interface IPrescriptionTemplateService { }
    public class OperationRecordPrescriptionService : IOperationRecordPrescriptionService { }
    public class PrescriptionDrugService : IPrescriptionDrugService { }
    public class PrescriptionTemplateService : IPrescriptionTemplateService { }
}
