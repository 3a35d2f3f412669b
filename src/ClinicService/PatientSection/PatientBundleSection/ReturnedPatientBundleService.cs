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

    public class ReturnedPatientBundleService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IMoneyTransactionHelper moneyHelper)
        : BaseBusinessService<ReturnedPatientBundle, ReturnedPatientBundleViewModel>(db, mapper), IReturnedPatientBundleService
    {
        private const MoneyTransactionTypeEnum Type = MoneyTransactionTypeEnum.ReturnedPatientBundle;

        public async Task<PatientBundleSettlementViewModel> GetSettlementPreview(int patientBundleId, int clinicId)
        {
            var bundle = await helper.Spread(patientBundleId, clinicId);
            return bundle == null ? null : Settle(bundle);
        }

        /// <summary>Paid is net of returns; each item's used count is worth its share of the item's value.</summary>
        private static PatientBundleSettlementViewModel Settle(PatientBundleViewModel bundle)
        {
            var consumed = bundle.Items.Sum(i => i.Count == 0 ? 0 : i.Value * (i.Count - i.Remaining) / i.Count);
            return new PatientBundleSettlementViewModel { Paid = bundle.Paid, Consumed = consumed, Refundable = Math.Max(bundle.Paid - consumed, 0) };
        }

        public override Task<ReturnedPatientBundleViewModel> Insert(ReturnedPatientBundleViewModel model, int clinicId, string clinicUserId)
        {
            var returned = mapper.Map<ReturnedPatientBundle>(model);
            returned.ReturnedPatientBundleId = 0;
            returned.ClinicId = clinicId;
            return Save(returned, 0, clinicId, clinicUserId);
        }

        public override async Task<ReturnedPatientBundleViewModel> Edit(ReturnedPatientBundleViewModel model, int clinicId, string clinicUserId)
        {
            var returned = await Find(model.ReturnedPatientBundleId, clinicId);
            if (returned == null)
                return null;
            model.PatientBundleId = returned.PatientBundleId;
            var old = returned.Amount;
            return await Save(mapper.Map(model, returned), old, clinicId, clinicUserId);
        }

        private async Task<ReturnedPatientBundleViewModel> Save(ReturnedPatientBundle returned, decimal old, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            var bundle = await helper.Spread(returned.PatientBundleId, clinicId);
            if (bundle == null || returned.Amount <= 0 || returned.Amount > Settle(bundle).Refundable + old)
                return null;
            if (returned.Date == default)
                returned.Date = DateTime.Now;
            if (returned.ReturnedPatientBundleId == 0)
                db.Add(returned);
            await db.SaveChangesAsync();
            await moneyHelper.Remove(Type, returned.ReturnedPatientBundleId, clinicId);
            if (await moneyHelper.Add(Type, returned.ReturnedPatientBundleId, -returned.Amount, returned.PaymentMethod, bundle.ClinicBranchId,
                returned.ClinicLockerId, returned.Date, clinicId, clinicUserId) == null)
                return null;
            await helper.Spread(returned.PatientBundleId, clinicId);
            await transaction.CommitAsync();
            return mapper.Map<ReturnedPatientBundleViewModel>(returned);
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            var returned = await Find(id, clinicId);
            if (returned == null || !await base.Delete(id, clinicId, clinicUserId))
                return false;
            await moneyHelper.Remove(Type, id, clinicId);
            return await helper.Spread(returned.PatientBundleId, clinicId) != null;
        }
    }
}
