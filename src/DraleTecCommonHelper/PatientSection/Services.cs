/*
 * Empty helper contracts and matching implementations for patients, patient bundles, patient
 * files, patient money packages and patient money transactions. Each class implements its
 * like-named interface and adds no members.
 */
namespace DraleTecCommonHelper.PatientSection
{
    public interface IPatientBundleCommonHelper { }
    public interface IPatientCommonHelper { }
    public interface IPatientFileCommonHelper { }
    public interface IPatientMoneyPackageCommonHelper { }
    public interface IPatientMoneyTransactionCommonHelper { }
    public class PatientBundleCommonHelper : IPatientBundleCommonHelper { }
    public class PatientCommonHelper : IPatientCommonHelper { }
    public class PatientFileCommonHelper : IPatientFileCommonHelper { }
    public class PatientMoneyPackageCommonHelper : IPatientMoneyPackageCommonHelper { }
    public class PatientMoneyTransactionCommonHelper : IPatientMoneyTransactionCommonHelper { }
}
