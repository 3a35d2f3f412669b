using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientBundleSection
{
    public interface IPatientBundlePaymentService : IBaseBusinessService<PatientBundlePayment, PatientBundlePaymentViewModel>
    {
        Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelId(int id, int clinicId, string clinicUserId);
        Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelPackageId(int id, int clinicId, string clinicUserId);
    }

    /// <summary>A payment from a money package lowers its balance instead of moving cash.</summary>
    public class PatientBundlePaymentService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IMoneyTransactionHelper moneyHelper)
        : CheckedService<PatientBundlePayment, PatientBundlePaymentViewModel>(db, mapper), IPatientBundlePaymentService
    {
        protected override async Task<bool> Apply(PatientBundlePayment p, bool deleted, int clinicId, string clinicUserId)
        {
            var bundle = await helper.Spread(p.PatientBundleId, clinicId);
            await moneyHelper.Remove(MoneyTransactionTypeEnum.PatientBundlePayment, p.PatientBundlePaymentId, clinicId);
            return bundle != null && await helper.Recount(p.PatientMoneyPackageId, clinicId) && (deleted || p.PatientMoneyPackageId != null
                || await moneyHelper.Add(MoneyTransactionTypeEnum.PatientBundlePayment, p.PatientBundlePaymentId, p.Amount, p.PaymentMethod, bundle.ClinicBranchId, null, p.Date, clinicId, clinicUserId) != null);
        }

        public async Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelId(int id, int clinicId, string clinicUserId)
        {
            return mapper.Map<List<PatientBundlePaymentViewModel>>(await Query(clinicId).Where(p => p.PatientBundleId == id).OrderBy(p => p.Date).ToListAsync());
        }

        public async Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelPackageId(int id, int clinicId, string clinicUserId)
        {
            return mapper.Map<List<PatientBundlePaymentViewModel>>(await Query(clinicId).Where(p => p.PatientMoneyPackageId == id).OrderBy(p => p.Date).ToListAsync());
        }
    }
}
