using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.PatientSection.PatientBundleSection;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientBundleSection;

namespace ClinicService.PatientSection.PatientBundleSection
{
    public interface IReturnedPatientBundleService : IBaseBusinessService<ReturnedPatientBundle, ReturnedPatientBundleViewModel>
    {
        Task<PatientBundleSettlementViewModel> GetSettlementPreview(int patientBundleId, int clinicId);
    }

    /// <summary>A return may not bring what was paid below the value of the items used.</summary>
    public class ReturnedPatientBundleService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IMoneyTransactionHelper moneyHelper)
        : CheckedService<ReturnedPatientBundle, ReturnedPatientBundleViewModel>(db, mapper), IReturnedPatientBundleService
    {
        public async Task<PatientBundleSettlementViewModel> GetSettlementPreview(int patientBundleId, int clinicId)
        {
            var bundle = await helper.Spread(patientBundleId, clinicId);
            return bundle == null ? null : new PatientBundleSettlementViewModel { Paid = bundle.Paid, Consumed = Consumed(bundle), Refundable = Math.Max(bundle.Paid - Consumed(bundle), 0) };
        }

        private static decimal Consumed(PatientBundleViewModel bundle)
        {
            return bundle.Items.Sum(i => i.Count == 0 ? 0 : i.Value * (i.Count - i.Remaining) / i.Count);
        }

        protected override async Task<bool> Apply(ReturnedPatientBundle r, bool deleted, int clinicId, string clinicUserId)
        {
            var bundle = await helper.Spread(r.PatientBundleId, clinicId);
            await moneyHelper.Remove(MoneyTransactionTypeEnum.ReturnedPatientBundle, r.ReturnedPatientBundleId, clinicId);
            return bundle != null && (deleted || r.Amount > 0 && bundle.Paid >= Consumed(bundle) && await moneyHelper.Add(MoneyTransactionTypeEnum.ReturnedPatientBundle,
                r.ReturnedPatientBundleId, -r.Amount, PaymentMethodEnum.Cash, bundle.ClinicBranchId, null, r.Date, clinicId, clinicUserId) != null);
        }
    }
}
