namespace HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection
{
    public class MP_CosmeticProcedurePageModel { }
    public class MP_LaserPageModel { }
}
