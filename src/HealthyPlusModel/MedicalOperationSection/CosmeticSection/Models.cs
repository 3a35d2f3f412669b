namespace HealthyPlusModel.MedicalOperationSection.CosmeticSection
{
    public class MP_CosmeticProcedure { }
    public class MP_CosmeticProcedureFollowup { }
    public class MP_Laser { }
}
