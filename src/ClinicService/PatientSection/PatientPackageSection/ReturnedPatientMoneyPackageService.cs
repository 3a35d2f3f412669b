/*
 * Validates returns of money packages and records each one as a cash movement with the negated
 * amount. The package being returned supplies the payment method and branch.
 */
using AutoMapper;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientPackageSection;

namespace ClinicService.PatientSection.PatientPackageSection;

public interface IReturnedPatientMoneyPackageService : IBaseBusinessService<ReturnedPatientMoneyPackage, ReturnedPatientMoneyPackageViewModel>
{
}

public class ReturnedPatientMoneyPackageService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper money)
    : CheckedService<ReturnedPatientMoneyPackage, ReturnedPatientMoneyPackageViewModel>(db, mapper, money), IReturnedPatientMoneyPackageService
{
    /// <summary>
    /// Recount runs first. The package is then loaded by primary key with FindAsync, and the chain
    /// stops if it is missing. The cash entry takes the negated Amount and the package's
    /// PaymentMethod and ClinicBranchId, and passes the deleted flag through.
    /// </summary>
    protected override async Task<bool> Apply(ReturnedPatientMoneyPackage r, bool deleted, int clinicId, string clinicUserId) =>
        await Recount(r.PatientMoneyPackageId, clinicId) && await db.Set<PatientMoneyPackage>().FindAsync(r.PatientMoneyPackageId) is { } p && await Cash(
            MoneyTransactionTypeEnum.ReturnedPatientMoneyPackage, r.ReturnedPatientMoneyPackageId, -r.Amount, p.PaymentMethod, p.ClinicBranchId, r.Date, deleted, clinicId, clinicUserId);
}
