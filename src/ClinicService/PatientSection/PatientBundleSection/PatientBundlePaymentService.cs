using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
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
        : BaseBusinessService<PatientBundlePayment, PatientBundlePaymentViewModel>(db, mapper), IPatientBundlePaymentService
    {
        private const MoneyTransactionTypeEnum Type = MoneyTransactionTypeEnum.PatientBundlePayment;

        public async Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelId(int id, int clinicId, string clinicUserId)
        {
            return mapper.Map<List<PatientBundlePaymentViewModel>>(await Query(clinicId).Where(p => p.PatientBundleId == id).OrderBy(p => p.Date).ToListAsync());
        }

        public async Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelPackageId(int id, int clinicId, string clinicUserId)
        {
            return mapper.Map<List<PatientBundlePaymentViewModel>>(await Query(clinicId).Where(p => p.PatientMoneyPackageId == id).OrderBy(p => p.Date).ToListAsync());
        }

        public override Task<PatientBundlePaymentViewModel> Insert(PatientBundlePaymentViewModel model, int clinicId, string clinicUserId)
        {
            var payment = mapper.Map<PatientBundlePayment>(model);
            payment.PatientBundlePaymentId = 0;
            payment.ClinicId = clinicId;
            return Save(payment, payment.Amount, clinicId, clinicUserId);
        }

        public override async Task<PatientBundlePaymentViewModel> Edit(PatientBundlePaymentViewModel model, int clinicId, string clinicUserId)
        {
            var payment = await Find(model.PatientBundlePaymentId, clinicId);
            if (payment == null)
                return null;
            (model.PatientBundleId, model.PatientMoneyPackageId) = (payment.PatientBundleId, payment.PatientMoneyPackageId);
            var change = model.Amount - payment.Amount;
            return await Save(mapper.Map(model, payment), change, clinicId, clinicUserId);
        }

        private async Task<PatientBundlePaymentViewModel> Save(PatientBundlePayment payment, decimal change, int clinicId, string clinicUserId)
        {
            await using var transaction = await db.Database.BeginTransactionAsync();
            var bundle = await db.Set<PatientBundle>().FirstOrDefaultAsync(p => p.PatientBundleId == payment.PatientBundleId && p.ClinicId == clinicId);
            var package = await db.Set<PatientMoneyPackage>().FirstOrDefaultAsync(p => p.PatientMoneyPackageId == payment.PatientMoneyPackageId && p.ClinicId == clinicId);
            if (bundle == null || payment.Amount <= 0 || payment.PatientMoneyPackageId != null && (package?.PatientId != bundle.PatientId || package.Balance < change))
                return null;
            if (package != null)
                package.Balance -= change;
            if (payment.Date == default)
                payment.Date = DateTime.Now;
            if (payment.PatientBundlePaymentId == 0)
                db.Add(payment);
            await db.SaveChangesAsync();
            await moneyHelper.Remove(Type, payment.PatientBundlePaymentId, clinicId);
            if (package == null && await moneyHelper.Add(Type, payment.PatientBundlePaymentId, payment.Amount, payment.PaymentMethod, bundle.ClinicBranchId,
                payment.ClinicLockerId, payment.Date, clinicId, clinicUserId) == null)
                return null;
            await helper.Spread(bundle.PatientBundleId, clinicId);
            await transaction.CommitAsync();
            return mapper.Map<PatientBundlePaymentViewModel>(payment);
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            var payment = await Find(id, clinicId);
            if (payment == null || !await base.Delete(id, clinicId, clinicUserId))
                return false;
            await db.Set<PatientMoneyPackage>().Where(p => p.PatientMoneyPackageId == payment.PatientMoneyPackageId)
                .ExecuteUpdateAsync(s => s.SetProperty(p => p.Balance, p => p.Balance + payment.Amount));
            await moneyHelper.Remove(Type, id, clinicId);
            return await helper.Spread(payment.PatientBundleId, clinicId) != null;
        }
    }
}
