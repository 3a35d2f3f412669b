/*
 * Validates patient bundle payments, ties each to a cash movement, and lists them by bundle or by
 * money package. Apply needs three things in order: the bundle from helper.Spread, a successful
 * Recount of the linked money package, and a successful Cash call. The two list methods read
 * through the inherited Query.
 */
using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using ClinicService.ClinicSection.Helper;
using ClinicService.PatientSection.PatientBundleSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientBundleSection;

public interface IPatientBundlePaymentService : IBaseBusinessService<PatientBundlePayment, PatientBundlePaymentViewModel>
{
    Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelId(int id, int clinicId, string clinicUserId);
    Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelPackageId(int id, int clinicId, string clinicUserId);
}

public class PatientBundlePaymentService(ClinicDbContext db, IMapper mapper, IPatientBundleHelper helper, IMoneyTransactionHelper money)
    : CheckedService<PatientBundlePayment, PatientBundlePaymentViewModel>(db, mapper, money), IPatientBundlePaymentService
{
    /// <summary>
    /// An unknown bundle makes Spread return null, which fails the pattern match and stops the
    /// chain before Recount or Cash run. The flag passed to Cash after the date is true for
    /// deletions and also for any payment drawn from a money package. A package-funded payment is
    /// therefore handed to Cash the same way as a deleted one. The branch comes from the bundle,
    /// not from the payment.
    /// </summary>
    protected override async Task<bool> Apply(PatientBundlePayment p, bool deleted, int clinicId, string clinicUserId) =>
        await helper.Spread(p.PatientBundleId, clinicId) is { } b && await Recount(p.PatientMoneyPackageId, clinicId) && await Cash(MoneyTransactionTypeEnum.PatientBundlePayment,
            p.PatientBundlePaymentId, p.Amount, p.PaymentMethod, b.ClinicBranchId, p.Date, deleted || p.PatientMoneyPackageId != null, clinicId, clinicUserId);

    public async Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelId(int id, int clinicId, string clinicUserId) =>
        mapper.Map<List<PatientBundlePaymentViewModel>>(await Query(clinicId).Where(p => p.PatientBundleId == id).ToListAsync());

    public async Task<List<PatientBundlePaymentViewModel>> GetByPatientBundelPackageId(int id, int clinicId, string clinicUserId) =>
        mapper.Map<List<PatientBundlePaymentViewModel>>(await Query(clinicId).Where(p => p.PatientMoneyPackageId == id).ToListAsync());
}
