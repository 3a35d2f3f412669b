/*
 * Stores, reads, deletes and prints the single prescription attached to an operation record,
 * always scoped to one clinic. Every read goes through the private query, which loads the items in
 * id order together with each item's drug. A write first checks that the operation record exists
 * in the clinic and that every drug exists in the clinic. It then replaces the item list and
 * re-reads the saved prescription to build its answer. Printing builds an English or Arabic HTML
 * page and hands it to the file helper.
 */
using System.Net;
using System.Text;
using AutoMapper;
using ClinicModel.OperationRecordSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationRecordSection.Prescription;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.OperationRecordSection.Prescription
{
    public interface IOperationRecordPrescriptionService
    {
        Task<OperationRecordPrescriptionViewModel> GetByOperationRecordId(int operationRecordId, int clinicId, string clinicUserId);
        Task<OperationRecordPrescriptionViewModel> Upsert(OperationRecordPrescriptionViewModel model, int clinicId, string clinicUserId);
        Task<bool> Delete(int operationRecordId, int clinicId, string clinicUserId);
        Task<string> Print(int operationRecordId, string paperSize, int clinicId, string clinicUserId, string lang);
    }

    /// <summary>
    /// One prescription per operation record, addressed by the record's id; an existing record without
    /// one answers an empty prescription.
    /// </summary>
    public class OperationRecordPrescriptionService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : IOperationRecordPrescriptionService
    {
        /// <summary>
        /// Filters by clinic and operation record. It loads the items sorted by their own id, so
        /// the view and the printed table keep insertion order, and loads the drug behind each
        /// item.
        /// </summary>
        private IQueryable<OperationRecordPrescription> Query(int operationRecordId, int clinicId)
        {
            return db.Set<OperationRecordPrescription>().Where(p => p.ClinicId == clinicId && p.OperationRecordId == operationRecordId)
                .Include(p => p.Items.OrderBy(i => i.OperationRecordPrescriptionItemId)).ThenInclude(i => i.PrescriptionDrug);
        }

        private Task<bool> RecordExists(int operationRecordId, int clinicId)
        {
            return db.Set<OperationRecord>().AnyAsync(r => r.OperationRecordId == operationRecordId && r.ClinicId == clinicId);
        }

        public async Task<OperationRecordPrescriptionViewModel> GetByOperationRecordId(int operationRecordId, int clinicId, string clinicUserId)
        {
            // No tracking here, because this read only builds a view model.
            var prescription = await Query(operationRecordId, clinicId).AsNoTracking().FirstOrDefaultAsync();
            if (prescription != null)
                return mapper.Map<OperationRecordPrescriptionViewModel>(prescription);
            // Null means the operation record is not in this clinic. A record with no prescription
            // yet gets an empty model that carries only the record id, so callers can tell the two
            // cases apart.
            return await RecordExists(operationRecordId, clinicId) ? new OperationRecordPrescriptionViewModel { OperationRecordId = operationRecordId } : null;
        }

        public async Task<OperationRecordPrescriptionViewModel> Upsert(OperationRecordPrescriptionViewModel model, int clinicId, string clinicUserId)
        {
            // Returns null without writing when the record is not in this clinic or any item names
            // a drug from outside it.
            if (!await RecordExists(model.OperationRecordId, clinicId) || !await PrescriptionDrugService.AllInClinic(db, model.Items, clinicId))
                return null;
            // This read is tracked, so the existing items can be removed and the mapped values
            // saved.
            var prescription = await Query(model.OperationRecordId, clinicId).FirstOrDefaultAsync();
            if (prescription == null)
                prescription = db.Add(new OperationRecordPrescription { ClinicId = clinicId }).Entity;
            else
                db.RemoveRange(prescription.Items);
            mapper.Map(model, prescription);
            await db.SaveChangesAsync();
            // Re-reads through the no-tracking path so the answer carries the drug details of
            // every item.
            return await GetByOperationRecordId(model.OperationRecordId, clinicId, clinicUserId);
        }

        public async Task<bool> Delete(int operationRecordId, int clinicId, string clinicUserId)
        {
            var prescription = await Query(operationRecordId, clinicId).FirstOrDefaultAsync();
            if (prescription == null)
                return false;
            db.Remove(prescription);
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<string> Print(int operationRecordId, string paperSize, int clinicId, string clinicUserId, string lang)
        {
            // The paper size is case-insensitive: "a5" becomes "A5". Any size other than A4 or A5,
            // including null, returns null before the database is touched.
            var size = paperSize?.ToUpper();
            if (size != "A4" && size != "A5")
                return null;
            // Adds the operation record and its patient, which the page header needs.
            var prescription = await Query(operationRecordId, clinicId).Include(p => p.OperationRecord.Patient).AsNoTracking().FirstOrDefaultAsync();
            if (prescription == null)
                return null;
            var record = prescription.OperationRecord;
            // The doctor is looked up by the record's doctor id within the clinic. If none
            // matches, the name is null, and encoding null yields null, which prints as empty
            // text.
            var doctor = await db.Set<Doctor>().Where(d => d.DoctorId == record.DoctorId && d.ClinicId == clinicId).Select(d => d.Name).FirstOrDefaultAsync();
            // Only the exact value "ar" selects Arabic labels and right-to-left layout. Any other
            // value, null included, gives English.
            var ar = lang == "ar";
            string[] labels = ar
                ? ["روشتة", "المريض", "الطبيب", "التاريخ", "الدواء", "الجرعة", "المدة", "ملاحظات"]
                : ["Prescription", "Patient", "Doctor", "Date", "Drug", "Dose", "Duration", "Notes"];
            // Labels 0 to 3 are the heading and the patient, doctor and date captions. Labels 4 to
            // 7 become the table headers. The doubled braces produce the literal braces of the CSS
            // @page rule.
            var html = new StringBuilder($"<html dir='{(ar ? "rtl" : "ltr")}'><head><meta charset='utf-8' /><style>@page {{ size: {size}; }}</style></head><body>");
            html.Append($"<h2>{labels[0]}</h2><p>{labels[1]}: {Encode(record.Patient.FullName)}</p><p>{labels[2]}: {Encode(doctor)}</p>");
            html.Append($"<p>{labels[3]}: {record.Date:yyyy-MM-dd}</p><table border='1'><tr>{string.Concat(labels.Skip(4).Select(l => $"<th>{l}</th>"))}</tr>");
            foreach (var item in prescription.Items)
            {
                // Joins only the non-empty drug parts with single spaces. For example, name
                // "Amoxicillin", strength empty and form "Capsule" give "Amoxicillin Capsule".
                var drug = string.Join(" ", new[] { item.PrescriptionDrug.Name, item.PrescriptionDrug.Strength, item.PrescriptionDrug.Form }.Where(s => !string.IsNullOrEmpty(s)));
                // Every cell that comes from stored data is HTML-encoded. The labels are constants
                // and are inserted as they are.
                html.Append($"<tr>{string.Concat(new[] { drug, item.Dose, item.Duration, item.Notes }.Select(c => $"<td>{Encode(c)}</td>"))}</tr>");
            }
            html.Append($"</table><p>{Encode(prescription.Notes)}</p></body></html>");
            // Returns whatever string the file helper gives back for the written page.
            return await fileHelper.WriteFile($"Prescription_{operationRecordId}.html", html.ToString());
        }

        /// <summary>
        /// Escapes characters such as &lt; and &amp; so stored text cannot change the page markup.
        /// </summary>
        private static string Encode(string text) => WebUtility.HtmlEncode(text);
    }
}
