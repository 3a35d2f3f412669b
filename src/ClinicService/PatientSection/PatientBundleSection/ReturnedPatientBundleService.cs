/*
 * Handles returns of patient bundles: a preview of the refundable amount, and the check made when
 * a return is saved or deleted. Both use the bundle from helper.Spread and the same Consumed sum.
 */
using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models.PatientSection.PatientBundleSection;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientBundleSection;

namespace ClinicService.PatientSection.PatientBundleSection;

public interface IReturnedPatientBundleService : IBaseBusinessService<ReturnedPatientBundle, ReturnedPatientBundleViewModel>
{
    Task<PatientBundleSettlementViewModel> GetSettlementPreview(int patientBundleId, int clinicId);
}

public class ReturnedPatientBundleService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IMoneyTransactionHelper money)
    : CheckedService<ReturnedPatientBundle, ReturnedPatientBundleViewModel>(db, mapper, money), IReturnedPatientBundleService
{
    /// <summary>
    /// Refundable is Paid minus Consumed, floored at 0. An unknown bundle gives null.
    /// </summary>
    public async Task<PatientBundleSettlementViewModel> GetSettlementPreview(int patientBundleId, int clinicId) =>
        await helper.Spread(patientBundleId, clinicId) is { } b ? new() { Paid = b.Paid, Consumed = Consumed(b), Refundable = Math.Max(b.Paid - Consumed(b), 0) } : null;

    /// <summary>
    /// Each item contributes its Value in proportion to the used part of its Count. Example: Value
    /// 300, Count 10, Remaining 4 gives 300 * 6 / 10 = 180. Items with Count 0 add nothing, which
    /// avoids a division by zero.
    /// </summary>
    private static decimal Consumed(PatientBundleViewModel b) => b.Items.Sum(i => i.Count == 0 ? 0 : i.Value * (i.Count - i.Remaining) / i.Count);

    /// <summary>
    /// A saved return needs a positive Amount and a bundle whose Paid is at least Consumed; a
    /// deletion skips both tests. The cash entry uses the negated Amount, always as Cash, with the
    /// bundle's branch.
    /// </summary>
    protected override async Task<bool> Apply(ReturnedPatientBundle r, bool deleted, int clinicId, string clinicUserId) =>
        await helper.Spread(r.PatientBundleId, clinicId) is { } b && (deleted || r.Amount > 0 && b.Paid >= Consumed(b)) && await Cash(MoneyTransactionTypeEnum.ReturnedPatientBundle,
            r.ReturnedPatientBundleId, -r.Amount, PaymentMethodEnum.Cash, b.ClinicBranchId, r.Date, deleted, clinicId, clinicUserId);
}
