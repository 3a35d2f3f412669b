/*
 * Exercises the prescription endpoints through the signed-in client: dose, drug and medicine
 * search, prescription templates, and the prescription attached to an operation record. Drugs are
 * created through the API with Drug. Rows the caller should not reach, or that have no endpoint
 * here, are written straight through the factory. These are a drug of another clinic and a full
 * operation record. Distinctive names with a suffix keep each search from matching rows that other
 * tests in the api collection create.
 */
using HealthyPlusModel.OperationRecordSection.Prescription;

namespace ClinicServer.Tests;

[Collection("api")]
public class PrescriptionTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string TemplateRoute = "/PrescriptionTemplate/", RecordPrescriptionRoute = "/OperationRecordPrescription/",
        DrugKey = "prescriptionDrugId", TemplateKey = "prescriptionTemplateId";

    /// <summary>
    /// Every drug gets form tablet and strength 5 mg, and the record test's print check expects
    /// them in the line "Cataflam-rx 5 mg tablet".
    /// </summary>
    async Task<int> Drug(string name) => (await client.Post("/PrescriptionDrug/insert", new { name, form = "tablet", strength = "5 mg" })).Int(DrugKey);
    /// <summary>
    /// Builds a one-item list, which is why the read-backs use Single().
    /// </summary>
    static object Items(int drug, string dose) => new[] { new { prescriptionDrugId = drug, dose } };

    [Fact]
    public async Task DosesDrugsAndMedicines_Search()
    {
        var dose = (await client.Post("/MedicineDose/insert", new { name = "1 tablet every 8 HOURS" })).Int("medicineDoseId");
        // The dose was stored with "HOURS" and is found with "hours", so the search ignores case.
        Assert.Equal([dose], (await client.Get("/MedicineDose/Search/Search?q=every 8 hours")).Ints("medicineDoseId"));
        Assert.Equal(200, await client.DeleteAsync($"/MedicineDose/delete/{dose}").Code());
        var (brufen, other) = (await Drug("Brufen-med"), await Drug("Zantac-med"));
        Assert.Equal([brufen], (await client.Get("/PrescriptionDrug/Search/Search?q=BRUFEN-med")).Ints(DrugKey));
        // Only brufen matches the term, so other comes back solely because of includeIds.
        Assert.Equal([brufen, other], (await client.Get($"/Medicine/SearchByTerm?term=brufen-MED&includeIds={other}")).Ints(DrugKey));
        // An includeIds entry that is not an integer is rejected with 400.
        Assert.Equal(400, await client.GetAsync("/Medicine/SearchByTerm?includeIds=1,a").Code());
    }

    [Fact]
    public async Task Templates_UpsertReplacesItems_AndSoftDeleteHides()
    {
        var drug = await Drug("Augmentin-tpl");
        var id = (await client.Post(TemplateRoute + "Upsert/Upsert", new { name = "Throat tpl", items = Items(drug, "1x3") })).Int(TemplateKey);
        // Upserting with the returned id replaces the item list, so only the 1x1 dose remains.
        await client.Post(TemplateRoute + "Upsert/Upsert", new { prescriptionTemplateId = id, name = "Throat tpl", items = Items(drug, "1x1") });
        Assert.Equal("1x1 Augmentin-tpl", (await client.Get($"{TemplateRoute}GetById/GetById/{id}"))
            .GetProperty("items").EnumerateArray().Single().Str("dose", "prescriptionDrugName"));
        Assert.Equal([id], (await client.Get(TemplateRoute + "Search/Search?q=throat TPL")).Ints(TemplateKey));
        // ClinicId -1 puts this drug outside the caller's clinic, so a template that lists it is
        // refused.
        var foreign = factory.Add(new PrescriptionDrug { ClinicId = -1 }).PrescriptionDrugId;
        Assert.Equal(400, await client.PostAsJsonAsync(TemplateRoute + "Upsert/Upsert", new { name = "x", items = Items(foreign, "") }).Code());
        await client.DeleteAsync($"{TemplateRoute}Delete/Delete/{id}");
        // After delete, the template no longer matches the search and GetById answers 400.
        Assert.Empty((await client.Get(TemplateRoute + "Search/Search?q=throat TPL")).Ints(TemplateKey));
        Assert.Equal(400, await client.GetAsync($"{TemplateRoute}GetById/GetById/{id}").Code());
    }

    [Fact]
    public async Task RecordPrescription_UpsertPrintAndDelete()
    {
        var drug = await Drug("Cataflam-rx");
        // The doctor name, date and patient name seeded here are the values the print check looks
        // for.
        var recordId = factory.Add(new OperationRecord { ClinicId = 1, Doctor = new Doctor { ClinicId = 1, Name = "Dr. Rx" }, Date = new DateTime(2030, 3, 4),
            Patient = new() { ClinicId = 1, FullName = "Rx Patient" }, Operation = new() { ClinicId = 1 } }).OperationRecordId;
        var get = $"{RecordPrescriptionRoute}GetByOperationRecord/GetByOperationRecord/{recordId}";
        // Both upserts target the same record, and the second replaces the first, leaving only
        // 1x3.
        foreach (var dose in new[] { "1x2", "1x3" })
            await client.Post(RecordPrescriptionRoute + "Upsert/Upsert", new { operationRecordId = recordId, items = Items(drug, dose) });
        Assert.Equal("1x3", (await client.Get(get)).GetProperty("items").EnumerateArray().Single().Str("dose"));
        // The drug is still used by this record's prescription, so deleting it fails with 400.
        Assert.Equal(400, await client.DeleteAsync($"/PrescriptionDrug/delete/{drug}").Code());
        var print = await client.GetAsync($"{RecordPrescriptionRoute}Print/Print/{recordId}?paperSize=A5&lang=ar").Text();
        // With lang=ar the page must hold the Arabic label in the list, and the date must appear
        // as 2030-03-04.
        Assert.All(new[] { "size: A5", "Rx Patient", "Dr. Rx", "2030-03-04", "Cataflam-rx 5 mg tablet", "الجرعة" }, text => Assert.Contains(text, print));
        // Letter is not an accepted paper size and gets 400.
        Assert.Equal(400, await client.GetAsync($"{RecordPrescriptionRoute}Print/Print/{recordId}?paperSize=Letter").Code());
        await client.DeleteAsync($"{RecordPrescriptionRoute}Delete/Delete/{recordId}");
        // The record's prescription can still be fetched after delete, but it holds no items.
        Assert.Empty((await client.Get(get)).GetProperty("items").EnumerateArray());
    }
}
