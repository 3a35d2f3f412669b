namespace ClinicModel.MedicalOperationSection.CosmeticSection
{
    public class CosmeticProcedureFollowupViewModel { }
    public class MP_CosmeticProcedureViewModel { }
    public class MP_LaserViewModel { }
}
