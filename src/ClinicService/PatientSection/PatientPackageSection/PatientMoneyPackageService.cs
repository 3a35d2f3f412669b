using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicService.OperationRecordSection.Helper;
using ClinicService.PatientSection.PatientBundleSection;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientPackageSection;

public interface IPatientMoneyPackageService : IBaseBusinessService<PatientMoneyPackage, PatientMoneyPackageViewModel>
{
    Task<bool> EditPatientMoneyPackage(PatientMoneyPackageViewModel model, int clinicId, string clinicUserId);
    Task<SearchResponseViewModel> Search(PatientMoneyPackageSearchModel model, int clinicId, string clinicUserId);
    Task<bool> PayWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId);
    Task<bool> PayBundleWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId);
    Task<bool> DeleteBundlePaymentWithPackage(int id, int clinicId, string clinicUserId);
}

/// <summary>The cash comes in when the package is bought; spending from it moves none.</summary>
public class PatientMoneyPackageService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IOperationRecordEditHelper recordHelper,
    IPatientBundlePaymentService paymentService) : CheckedService<PatientMoneyPackage, PatientMoneyPackageViewModel>(db, mapper), IPatientMoneyPackageService
{
    protected override async Task<bool> Apply(PatientMoneyPackage p, bool deleted, int clinicId, string clinicUserId) => await helper.Recount(p.PatientMoneyPackageId, clinicId)
        && await helper.Cash(MoneyTransactionTypeEnum.PatientMoneyPackage, p.PatientMoneyPackageId, p.Amount, p.PaymentMethod, p.ClinicBranchId, p.Date, deleted, clinicId, clinicUserId);

    public async Task<bool> EditPatientMoneyPackage(PatientMoneyPackageViewModel model, int clinicId, string clinicUserId) => await Edit(model, clinicId, clinicUserId) != null;

    public Task<SearchResponseViewModel> Search(PatientMoneyPackageSearchModel model, int clinicId, string clinicUserId) =>
        Page(Query(clinicId).Where(p => model.PatientId == null || p.PatientId == model.PatientId).OrderByDescending(p => p.Date), model);

    /// <summary>Pays an operation record or sales bill of the package's patient by a receipt that moves no cash, kept as a consuming row.</summary>
    public async Task<bool> PayWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId)
    {
        await using var transaction = await db.Database.BeginTransactionAsync();
        var package = await Find(model.PatientMoneyPackageId, clinicId);
        if (package == null || model.Amount <= 0)
            return false;
        if (await db.Set<OperationRecord>().AnyAsync(r => r.OperationRecordId == model.OperationRecordId && r.ClinicId == clinicId && r.PatientId == package.PatientId))
            db.Add(new OperationRecordReceipt { ClinicId = clinicId, OperationRecordId = model.OperationRecordId.Value, Amount = model.Amount, PaymentMethod = package.PaymentMethod, Date = model.Date });
        else if (await db.Set<SalesBill>().AnyAsync(s => s.SalesBillId == model.SalesBillId && s.ClinicId == clinicId && s.PatientId == package.PatientId))
            db.Add(new SalesBillReceipt { SalesBillId = model.SalesBillId.Value, Amount = model.Amount, PaymentMethod = package.PaymentMethod });
        else
            return false;
        db.Add(new PatientBundleConsuming { PatientMoneyPackageId = package.PatientMoneyPackageId, OperationRecordId = model.OperationRecordId, SalesBillId = model.SalesBillId, Amount = model.Amount });
        if (!await helper.Recount(package.PatientMoneyPackageId, clinicId) || model.OperationRecordId != null && await recordHelper.Payments(model.OperationRecordId.Value, clinicId, true) == null)
            return false;
        await transaction.CommitAsync();
        return true;
    }

    public async Task<bool> PayBundleWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId) => await paymentService.Insert(new()
        { PatientBundleId = model.PatientBundleId, PatientMoneyPackageId = model.PatientMoneyPackageId, Amount = model.Amount, Date = model.Date }, clinicId, clinicUserId) != null;

    public async Task<bool> DeleteBundlePaymentWithPackage(int id, int clinicId, string clinicUserId) =>
        await db.Set<PatientBundlePayment>().AnyAsync(p => p.PatientBundlePaymentId == id && p.PatientMoneyPackageId != null) && await paymentService.Delete(id, clinicId, clinicUserId);
}
