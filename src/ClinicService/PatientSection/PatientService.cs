/*
 * Maintains patients: bulk insert, searches, an inactivity list and its export, money summaries,
 * and login credentials. Inactive is shared by the paged InactivePatient list and the export.
 * Summaries is shared by both PatientSummary overloads. Every credential change ends in
 * SavePassword, which hashes with ASP.NET Core Identity's PasswordHasher, stamps the row and
 * saves.
 */
using AutoMapper;
using ClinicModel.PatientSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.PatientSection;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.PatientSection;
using HealthyPlusModel.StockTransactionSection.Sales;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection;

public interface IPatientService : IBaseBusinessService<Patient, PatientViewModel>
{
    Task<List<PatientViewModel>> InsertList(List<PatientViewModel> models, int clinicId, string clinicUserId);
    Task<SearchResponseViewModel> Search(PatientSearchModel model, int clinicId);
    Task<List<PatientViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId);
    Task<SearchResponseViewModel> InactivePatient(InactivePatientSearchModel model, int clinicId, string clinicUserId);
    Task<string> ExportInactivePatientReport(InactivePatientSearchModel model, int clinicId, string clinicUserId, string lang);
    Task<PatientSummaryViewModel> PatientSummary(int patientId, int clinicId, string clinicUserId);
    Task<SearchResponseViewModel> PatientSummary(PatientSummarySearchModel model, int clinicId, string clinicUserId);
    Task<bool> SetLoginCreditional(SetPatientLoginCreditional model, int clinicId, string clinicUserId);
    Task<bool> ChangePassword(ChangePatientLoginCreditional model, int clinicId, string clinicUserId);
    Task<bool> DeletePatientUser(int patientId, int clinicId, string clinicUserId);
}

public class PatientService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : BaseBusinessService<Patient, PatientViewModel>(db, mapper), IPatientService
{
    /// <summary>
    /// Static, so every instance of the service shares one hasher.
    /// </summary>
    private static readonly PasswordHasher<Patient> Hasher = new();

    /// <summary>
    /// Each mapped patient gets PatientId 0, which discards any incoming id. It also gets this
    /// clinic and the creator stamps, whatever the models held. All rows are saved in one
    /// SaveChanges. The returned list is mapped after the save, so it carries the keys assigned on
    /// save.
    /// </summary>
    public async Task<List<PatientViewModel>> InsertList(List<PatientViewModel> models, int clinicId, string clinicUserId)
    {
        var patients = mapper.Map<List<Patient>>(models);
        foreach (var patient in patients)
        {
            patient.PatientId = 0;
            patient.ClinicId = clinicId;
            patient.CreatedId = clinicUserId;
            patient.CreatedDate = DateTime.Now;
        }
        db.AddRange(patients);
        await db.SaveChangesAsync();
        return mapper.Map<List<PatientViewModel>>(patients);
    }

    /// <summary>
    /// FullName matches case-insensitively, Mobile as a plain substring, and null fields are
    /// ignored. The highest PatientId comes first.
    /// </summary>
    public Task<SearchResponseViewModel> Search(PatientSearchModel model, int clinicId)
    {
        var name = model.FullName?.ToLower();
        var query = Query(clinicId).Where(p => (name == null || p.FullName.ToLower().Contains(name))
            && (model.Mobile == null || p.Mobile.Contains(model.Mobile)) && (model.CompanyId == null || p.CompanyId == model.CompanyId));
        return Page(query.OrderByDescending(p => p.PatientId), model);
    }

    /// <summary>
    /// Patients listed in includeIds are returned first, followed by up to 20 term matches ordered
    /// by name. DistinctBy drops a term match that is already included. A null term becomes empty,
    /// which matches every name, so the result is then the first 20 patients by name.
    /// </summary>
    public async Task<List<PatientViewModel>> SearchByTerm(string term, string includeIds, int clinicId, string clinicUserId)
    {
        var ids = Ids(includeIds) ?? [];
        term = term?.ToLower() ?? "";
        var found = await Query(clinicId).Where(p => p.FullName.ToLower().Contains(term) || p.Mobile.Contains(term)).OrderBy(p => p.FullName).Take(20).ToListAsync();
        var included = await Query(clinicId).Where(p => ids.Contains(p.PatientId)).ToListAsync();
        return mapper.Map<List<PatientViewModel>>(included.Concat(found).DistinctBy(p => p.PatientId).ToList());
    }

    /// <summary>
    /// A patient counts as inactive when they have neither an operation record nor a sales bill
    /// dated in the range. From is cut to midnight and To is extended to the next midnight, so both
    /// end days count in full. Example: From on the 1st at 15:00 and To on the 3rd give the range
    /// 1st 00:00 up to but not including 4th 00:00.
    /// </summary>
    private IQueryable<Patient> Inactive(InactivePatientSearchModel model, int clinicId)
    {
        var from = model.From.Date;
        var to = model.To.Date.AddDays(1);
        return Query(clinicId)
            .Where(p => !db.Set<OperationRecord>().Any(r => r.PatientId == p.PatientId && r.Date >= from && r.Date < to)
                && !db.Set<SalesBill>().Any(b => b.PatientId == p.PatientId && b.Date >= from && b.Date < to))
            .OrderBy(p => p.FullName);
    }

    public Task<SearchResponseViewModel> InactivePatient(InactivePatientSearchModel model, int clinicId, string clinicUserId)
    {
        return Page(Inactive(model, clinicId), model);
    }

    /// <summary>
    /// Loads every inactive patient with no paging. The headers follow lang, and the three columns
    /// match FullName, Mobile and Email.
    /// </summary>
    public async Task<string> ExportInactivePatientReport(InactivePatientSearchModel model, int clinicId, string clinicUserId, string lang)
    {
        var patients = await Inactive(model, clinicId).ToListAsync();
        return await fileHelper.WriteReport("InactivePatients.xls", lang == "ar" ? ["اسم المريض", "الموبايل", "البريد الإلكتروني"] : ["Patient Name", "Mobile", "Email"],
            patients.Select(p => new object[] { p.FullName, p.Mobile, p.Email }));
    }

    /// <summary>
    /// Returns null when no patient with this id is found through Query.
    /// </summary>
    public async Task<PatientSummaryViewModel> PatientSummary(int patientId, int clinicId, string clinicUserId)
    {
        return (await Summaries(Query(clinicId).Where(p => p.PatientId == patientId))).FirstOrDefault();
    }

    public async Task<SearchResponseViewModel> PatientSummary(PatientSummarySearchModel model, int clinicId, string clinicUserId)
    {
        var name = model.FullName?.ToLower();
        var query = Query(clinicId).Where(p => name == null || p.FullName.ToLower().Contains(name));
        // Page numbers below 1 are treated as 1. Total counts every matching patient, not just
        // those on the page.
        var page = query.OrderBy(p => p.FullName).ThenBy(p => p.PatientId).Skip((Math.Max(model.Page, 1) - 1) * model.RecordPerPage).Take(model.RecordPerPage);
        return new SearchResponseViewModel { Data = await Summaries(page), Total = await query.CountAsync() };
    }

    /// <summary>
    /// Each column is a subquery tied to the patient, and all of them are sent as one database
    /// query. PaidCash and PaidVisa count only PatientPayment rows with that exact method.
    /// FinalReturned sums refund amounts as stored. FinalCost is operation record Price minus
    /// Discount, plus sales bill Total minus Discount.
    /// </summary>
    private async Task<List<PatientSummaryViewModel>> Summaries(IQueryable<Patient> patients)
    {
        var money = db.Set<PatientMoneyTransaction>();
        var rows = await patients.Select(p => new PatientSummaryViewModel
        {
            PatientId = p.PatientId,
            FullName = p.FullName,
            PatientMobile = p.Mobile,
            PaidCash = money.Where(t => t.PatientId == p.PatientId && t.TransactionType == MoneyTransactionTypeEnum.PatientPayment && t.PaymentMethod == PaymentMethodEnum.Cash).Sum(t => t.Amount),
            PaidVisa = money.Where(t => t.PatientId == p.PatientId && t.TransactionType == MoneyTransactionTypeEnum.PatientPayment && t.PaymentMethod == PaymentMethodEnum.Visa).Sum(t => t.Amount),
            FinalReturned = money.Where(t => t.PatientId == p.PatientId && t.TransactionType == MoneyTransactionTypeEnum.PatientRefund).Sum(t => t.Amount),
            FinalCost = db.Set<OperationRecord>().Where(r => r.PatientId == p.PatientId).Sum(r => r.Price - r.Discount)
                + db.Set<SalesBill>().Where(b => b.PatientId == p.PatientId).Sum(b => b.Total - b.Discount),
            NumberOfOperationRecords = db.Set<OperationRecord>().Count(r => r.PatientId == p.PatientId),
            NumberOfSalesBill = db.Set<SalesBill>().Count(b => b.PatientId == p.PatientId)
        }).ToListAsync();
        // Money is computed in memory after the query. Example: cash 500, visa 200, returned 100
        // and cost 450 give 150. A negative value means cost exceeds net payments.
        rows.ForEach(s => s.Money = s.PaidCash + s.PaidVisa - s.FinalReturned - s.FinalCost);
        return rows;
    }

    /// <summary>
    /// Fails for an unknown patient, a blank user name, an empty password, or a user name already
    /// held by any other patient. That uniqueness check does not filter by ClinicId, so it spans
    /// all clinics.
    /// </summary>
    public async Task<bool> SetLoginCreditional(SetPatientLoginCreditional model, int clinicId, string clinicUserId)
    {
        var patient = await Find(model.PatientId, clinicId);
        if (patient == null || string.IsNullOrWhiteSpace(model.UserName) || string.IsNullOrEmpty(model.Password)
            || await db.Set<Patient>().AnyAsync(p => p.UserName == model.UserName && p.PatientId != model.PatientId))
            return false;
        patient.UserName = model.UserName;
        return await SavePassword(patient, model.Password, clinicUserId);
    }

    public async Task<bool> ChangePassword(ChangePatientLoginCreditional model, int clinicId, string clinicUserId)
    {
        var patient = await Find(model.PatientId, clinicId);
        // Only a patient who already has a UserName can change the password, and an empty password
        // is refused.
        return patient?.UserName != null && !string.IsNullOrEmpty(model.Password) && await SavePassword(patient, model.Password, clinicUserId);
    }

    /// <summary>
    /// Clearing UserName and passing a null password removes both credentials from the row.
    /// </summary>
    public async Task<bool> DeletePatientUser(int patientId, int clinicId, string clinicUserId)
    {
        var patient = await Find(patientId, clinicId);
        if (patient == null)
            return false;
        patient.UserName = null;
        return await SavePassword(patient, null, clinicUserId);
    }

    /// <summary>
    /// A null password stores a null hash. The method returns true once SaveChangesAsync completes;
    /// it never returns false.
    /// </summary>
    private async Task<bool> SavePassword(Patient patient, string password, string clinicUserId)
    {
        patient.PasswordHash = password == null ? null : Hasher.HashPassword(patient, password);
        Stamp(db.Entry(patient), "Modified", clinicUserId);
        await db.SaveChangesAsync();
        return true;
    }
}
