using AutoMapper;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientPackageSection;

namespace ClinicService.PatientSection.PatientPackageSection
{
    public interface IReturnedPatientMoneyPackageService : IBaseBusinessService<ReturnedPatientMoneyPackage, ReturnedPatientMoneyPackageViewModel>
    {
    }

    public class ReturnedPatientMoneyPackageService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IMoneyTransactionHelper moneyHelper)
        : CheckedService<ReturnedPatientMoneyPackage, ReturnedPatientMoneyPackageViewModel>(db, mapper), IReturnedPatientMoneyPackageService
    {
        protected override async Task<bool> Apply(ReturnedPatientMoneyPackage r, bool deleted, int clinicId, string clinicUserId)
        {
            var package = await db.Set<PatientMoneyPackage>().FindAsync(r.PatientMoneyPackageId);
            await moneyHelper.Remove(MoneyTransactionTypeEnum.ReturnedPatientMoneyPackage, r.ReturnedPatientMoneyPackageId, clinicId);
            return await helper.Recount(r.PatientMoneyPackageId, clinicId) && (deleted || await moneyHelper.Add(MoneyTransactionTypeEnum.ReturnedPatientMoneyPackage,
                r.ReturnedPatientMoneyPackageId, -r.Amount, package?.PaymentMethod ?? 0, package?.ClinicBranchId ?? 0, null, r.Date, clinicId, clinicUserId) != null);
        }
    }
}
