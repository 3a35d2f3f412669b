/*
 * Empty contract and class for a medical operation helper, with no members yet.
 */
namespace DraleTecCommonHelper.MedicalOperationSection
{
    public interface IMedicalOperationCommonHelper { }
    public class MedicalOperationCommonHelper : IMedicalOperationCommonHelper { }
}
