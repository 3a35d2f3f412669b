using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.OperationRecordSection.Helper;
using ClinicService.PatientSection.PatientBundleSection;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientPackageSection
{
    public interface IPatientMoneyPackageService : IBaseBusinessService<PatientMoneyPackage, PatientMoneyPackageViewModel>
    {
        Task<bool> EditPatientMoneyPackage(PatientMoneyPackageViewModel model, int clinicId, string clinicUserId);
        Task<SearchResponseViewModel> Search(PatientMoneyPackageSearchModel model, int clinicId, string clinicUserId);
        Task<bool> PayWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId);
        Task<bool> PayBundleWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId);
        Task<bool> DeleteBundlePaymentWithPackage(int id, int clinicId, string clinicUserId);
    }

    /// <summary>The cash comes in once when the package is bought; spending it only lowers Balance.</summary>
    public class PatientMoneyPackageService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper moneyHelper, IOperationRecordEditHelper recordHelper,
        IPatientBundlePaymentService paymentService) : BaseBusinessService<PatientMoneyPackage, PatientMoneyPackageViewModel>(db, mapper), IPatientMoneyPackageService
    {
        private const MoneyTransactionTypeEnum Type = MoneyTransactionTypeEnum.PatientMoneyPackage;

        public override async Task<PatientMoneyPackageViewModel> Insert(PatientMoneyPackageViewModel model, int clinicId, string clinicUserId)
        {
            model.Balance = model.Amount;
            await using var transaction = await db.Database.BeginTransactionAsync();
            var saved = await base.Insert(model, clinicId, clinicUserId);
            if (!await Cash(await Find(saved.PatientMoneyPackageId, clinicId), clinicId, clinicUserId))
                return null;
            await transaction.CommitAsync();
            return saved;
        }

        public async Task<bool> EditPatientMoneyPackage(PatientMoneyPackageViewModel model, int clinicId, string clinicUserId)
        {
            var package = await Find(model.PatientMoneyPackageId, clinicId);
            if (package == null)
                return false;
            model.Balance = package.Balance + model.Amount - package.Amount;
            model.PatientId = package.PatientId;
            await using var transaction = await db.Database.BeginTransactionAsync();
            if (model.Balance < 0 || !await Cash(mapper.Map(model, package), clinicId, clinicUserId))
                return false;
            await transaction.CommitAsync();
            return true;
        }

        private async Task<bool> Cash(PatientMoneyPackage package, int clinicId, string clinicUserId)
        {
            if (package.Date == default)
                package.Date = DateTime.Now;
            await db.SaveChangesAsync();
            await moneyHelper.Remove(Type, package.PatientMoneyPackageId, clinicId);
            return await moneyHelper.Add(Type, package.PatientMoneyPackageId, package.Amount, package.PaymentMethod, package.ClinicBranchId,
                package.ClinicLockerId, package.Date, clinicId, clinicUserId) != null;
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            var package = await Find(id, clinicId);
            if (package?.Balance != package?.Amount || !await base.Delete(id, clinicId, clinicUserId))
                return false;
            await moneyHelper.Remove(Type, id, clinicId);
            return true;
        }

        public Task<SearchResponseViewModel> Search(PatientMoneyPackageSearchModel model, int clinicId, string clinicUserId)
        {
            return Page(Query(clinicId).Where(p => model.PatientId == null || p.PatientId == model.PatientId).OrderByDescending(p => p.Date), model);
        }

        /// <summary>Pays one operation record (spread again) or sales bill of the package's patient with a receipt that moves no cash; the spend is kept as a consuming row.</summary>
        public async Task<bool> PayWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId)
        {
            var package = await Find(model.PatientMoneyPackageId, clinicId);
            if (package == null || model.Amount <= 0 || model.Amount > package.Balance)
                return false;
            var date = model.Date == default ? DateTime.Now : model.Date;
            await using var transaction = await db.Database.BeginTransactionAsync();
            if (model.OperationRecordId != null)
            {
                if (!await db.Set<OperationRecord>().AnyAsync(r => r.OperationRecordId == model.OperationRecordId && r.ClinicId == clinicId && r.PatientId == package.PatientId))
                    return false;
                db.Add(new OperationRecordReceipt { ClinicId = clinicId, OperationRecordId = model.OperationRecordId.Value, Amount = model.Amount, PaymentMethod = package.PaymentMethod, Date = date });
            }
            else if (await db.Set<SalesBill>().AnyAsync(s => s.SalesBillId == model.SalesBillId && s.ClinicId == clinicId && s.PatientId == package.PatientId))
                db.Add(new SalesBillReceipt { SalesBillId = model.SalesBillId.Value, Amount = model.Amount, PaymentMethod = package.PaymentMethod });
            else
                return false;
            db.Add(new PatientBundleConsuming { PatientMoneyPackageId = package.PatientMoneyPackageId, OperationRecordId = model.OperationRecordId, SalesBillId = model.SalesBillId,
                Amount = model.Amount, Date = date });
            package.Balance -= model.Amount;
            await db.SaveChangesAsync();
            if (model.OperationRecordId != null)
                await recordHelper.Payments(model.OperationRecordId.Value, clinicId, true);
            await transaction.CommitAsync();
            return true;
        }

        public async Task<bool> PayBundleWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId)
        {
            return await paymentService.Insert(new PatientBundlePaymentViewModel { PatientBundleId = model.PatientBundleId, PatientMoneyPackageId = model.PatientMoneyPackageId,
                Amount = model.Amount, Date = model.Date }, clinicId, clinicUserId) != null;
        }

        public async Task<bool> DeleteBundlePaymentWithPackage(int id, int clinicId, string clinicUserId)
        {
            return await db.Set<PatientBundlePayment>().AnyAsync(p => p.PatientBundlePaymentId == id && p.PatientMoneyPackageId != null)
                && await paymentService.Delete(id, clinicId, clinicUserId);
        }
    }
}
