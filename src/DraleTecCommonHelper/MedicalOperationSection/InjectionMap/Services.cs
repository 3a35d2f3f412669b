namespace DraleTecCommonHelper.MedicalOperationSection.InjectionMap
{
    public interface IInjectionMapCommonHelper { }
    public class InjectionMapCommonHelper : IInjectionMapCommonHelper { }
}
