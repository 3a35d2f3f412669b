/*
 * Empty helper contracts and classes for cosmetic procedure and laser pages; they declare no
 * members yet.
 */
namespace DraleTecCommonHelper.MedicalOperationSection.CosmeticSection
{
    public interface IMP_CosmeticProcedureCommonHelper { }
    public interface IMP_LaserCommonHelper { }
    public class MP_CosmeticProcedureCommonHelper : IMP_CosmeticProcedureCommonHelper { }
    public class MP_LaserCommonHelper : IMP_LaserCommonHelper { }
}
