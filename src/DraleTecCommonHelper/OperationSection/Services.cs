/*
 * Empty contract and class for an operation helper, with no members yet.
 */
namespace DraleTecCommonHelper.OperationSection
{
    public interface IOperationCommonHelper { }
    public class OperationCommonHelper : IOperationCommonHelper { }
}
