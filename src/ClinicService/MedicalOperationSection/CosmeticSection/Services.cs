namespace ClinicService.MedicalOperationSection.CosmeticSection
{
    public interface IMP_CosmeticProcedureService { }
    public interface IMP_LaserService { }
    public class MP_CosmeticProcedureService : IMP_CosmeticProcedureService { }
    public class MP_LaserService : IMP_LaserService { }
}
