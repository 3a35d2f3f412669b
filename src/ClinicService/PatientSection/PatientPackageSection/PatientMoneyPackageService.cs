/*
 * Manages prepaid patient money packages and spending from them. Apply recounts the package and
 * records its cash inflow through Cash. PayWithPackage spends a package on an operation record or
 * a sales bill. In one transaction it writes a receipt and a PatientBundleConsuming row, then
 * recounts the package. Bundle payments funded from a package go through
 * IPatientBundlePaymentService, so that service's checks run for them.
 */
using AutoMapper;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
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

namespace ClinicService.PatientSection.PatientPackageSection;

public interface IPatientMoneyPackageService : IBaseBusinessService<PatientMoneyPackage, PatientMoneyPackageViewModel>
{
    Task<bool> EditPatientMoneyPackage(PatientMoneyPackageViewModel model, int clinicId, string clinicUserId);
    Task<SearchResponseViewModel> Search(PatientMoneyPackageSearchModel model, int clinicId, string clinicUserId);
    Task<bool> PayWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId);
    Task<bool> PayBundleWithPackage(PayWithPackageViewModel model, int clinicId, string clinicUserId);
    Task<bool> DeleteBundlePaymentWithPackage(int id, int clinicId, string clinicUserId);
}

public class PatientMoneyPackageService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper money, IOperationRecordEditHelper recordHelper,
    IPatientBundlePaymentService paymentService) : CheckedService<PatientMoneyPackage, PatientMoneyPackageViewModel>(db, mapper, money), IPatientMoneyPackageService
{
    /// <summary>
    /// Recount runs before Cash, so a failed recount stops the chain before any cash call.
    /// </summary>
    protected override async Task<bool> Apply(PatientMoneyPackage p, bool deleted, int clinicId, string clinicUserId) => await Recount(p.PatientMoneyPackageId, clinicId)
        && await Cash(MoneyTransactionTypeEnum.PatientMoneyPackage, p.PatientMoneyPackageId, p.Amount, p.PaymentMethod, p.ClinicBranchId, p.Date, deleted, clinicId, clinicUserId);

    /// <summary>
    /// Reports only whether the base Edit returned a row.
    /// </summary>
    public async Task<bool> EditPatientMoneyPackage(PatientMoneyPackageViewModel model, int clinicId, string clinicUserId) => await Edit(model, clinicId, clinicUserId) != null;

    public Task<SearchResponseViewModel> Search(PatientMoneyPackageSearchModel model, int clinicId, string clinicUserId) =>
        Page(Query(clinicId).Where(p => model.PatientId == null || p.PatientId == model.PatientId).OrderByDescending(p => p.Date), model);

    /// <summary>
    /// The transaction opens before Find, so every check and write belongs to it. Each early false
    /// return leaves it uncommitted, and disposal rolls it back. When OperationRecordId is set the
    /// target is that operation record, otherwise the sales bill. Either way the target must belong
    /// to the package's patient.
    /// </summary>
    public async Task<bool> PayWithPackage(PayWithPackageViewModel m, int clinicId, string clinicUserId)
    {
        await using var transaction = await db.Database.BeginTransactionAsync();
        var p = await Find(m.PatientMoneyPackageId, clinicId);
        if (p == null || m.Amount <= 0 || !(m.OperationRecordId != null ? await db.Set<OperationRecord>().AnyAsync(r => r.OperationRecordId == m.OperationRecordId && r.PatientId == p.PatientId)
            : await db.Set<SalesBill>().AnyAsync(s => s.SalesBillId == m.SalesBillId && s.PatientId == p.PatientId)))
            return false;
        // The receipt copies the package's PaymentMethod. Only the operation record receipt gets
        // the clinic id and the date. SalesBillId.Value is reached only after the check above
        // found a bill with that SalesBillId.
        db.Add(m.OperationRecordId is int id ? new OperationRecordReceipt { ClinicId = clinicId, OperationRecordId = id, Amount = m.Amount, PaymentMethod = p.PaymentMethod, Date = m.Date }
            : new SalesBillReceipt { SalesBillId = m.SalesBillId.Value, Amount = m.Amount, PaymentMethod = p.PaymentMethod });
        // Records the spending against the package, copying both target ids as given.
        db.Add(new PatientBundleConsuming { PatientMoneyPackageId = p.PatientMoneyPackageId, OperationRecordId = m.OperationRecordId, SalesBillId = m.SalesBillId, Amount = m.Amount });
        // Recount runs after both rows are added. For an operation record, recordHelper.Payments
        // must also return non-null, otherwise nothing is committed.
        if (!await Recount(p.PatientMoneyPackageId, clinicId) || m.OperationRecordId != null && await recordHelper.Payments(m.OperationRecordId.Value, clinicId, true) == null)
            return false;
        await transaction.CommitAsync();
        return true;
    }

    /// <summary>
    /// Builds a bundle payment drawn from the package, with no PaymentMethod set, and passes it to
    /// the payment service's Insert. Success means Insert returned a row.
    /// </summary>
    public async Task<bool> PayBundleWithPackage(PayWithPackageViewModel m, int clinicId, string clinicUserId) => await paymentService.Insert(new()
        { PatientBundleId = m.PatientBundleId, PatientMoneyPackageId = m.PatientMoneyPackageId, Amount = m.Amount, Date = m.Date }, clinicId, clinicUserId) != null;

    /// <summary>
    /// Only payments that carry a PatientMoneyPackageId pass the first check. For any other id the
    /// method returns false without calling Delete.
    /// </summary>
    public async Task<bool> DeleteBundlePaymentWithPackage(int id, int clinicId, string clinicUserId) =>
        await db.Set<PatientBundlePayment>().AnyAsync(p => p.PatientBundlePaymentId == id && p.PatientMoneyPackageId != null) && await paymentService.Delete(id, clinicId, clinicUserId);
}
