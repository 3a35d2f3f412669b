using HealthyPlusModel.OperationRecordSection.Prescription;

namespace ClinicServer.Tests;

[Collection("api")]
public class PrescriptionTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string Tpl = "/PrescriptionTemplate/", Rx = "/OperationRecordPrescription/", D = "prescriptionDrugId", T = "prescriptionTemplateId";

    async Task<int> Drug(string name) => (await c.Post("/PrescriptionDrug/insert", new { name, form = "tablet", strength = "5 mg" })).Int(D);
    static object Items(int drug, string dose) => new[] { new { prescriptionDrugId = drug, dose } };

    [Fact]
    public async Task DosesDrugsAndMedicines_Search()
    {
        var dose = (await c.Post("/MedicineDose/insert", new { name = "1 tablet every 8 HOURS" })).Int("medicineDoseId");
        Assert.Equal([dose], (await c.Get("/MedicineDose/Search/Search?q=every 8 hours")).Ints("medicineDoseId"));
        Assert.Equal(200, await c.DeleteAsync($"/MedicineDose/delete/{dose}").Code());
        var (brufen, other) = (await Drug("Brufen-med"), await Drug("Zantac-med"));
        Assert.Equal([brufen], (await c.Get("/PrescriptionDrug/Search/Search?q=BRUFEN-med")).Ints(D));
        Assert.Equal([brufen, other], (await c.Get($"/Medicine/SearchByTerm?term=brufen-MED&includeIds={other}")).Ints(D));
        Assert.Equal(400, await c.GetAsync("/Medicine/SearchByTerm?includeIds=1,a").Code());
    }

    [Fact]
    public async Task Templates_UpsertReplacesItems_AndSoftDeleteHides()
    {
        var drug = await Drug("Augmentin-tpl");
        var id = (await c.Post(Tpl + "Upsert/Upsert", new { name = "Throat tpl", items = Items(drug, "1x3") })).Int(T);
        await c.Post(Tpl + "Upsert/Upsert", new { prescriptionTemplateId = id, name = "Throat tpl", items = Items(drug, "1x1") });
        Assert.Equal("1x1 Augmentin-tpl", (await c.Get($"{Tpl}GetById/GetById/{id}")).GetProperty("items").EnumerateArray().Single().Str("dose", "prescriptionDrugName"));
        Assert.Equal([id], (await c.Get(Tpl + "Search/Search?q=throat TPL")).Ints(T));
        var foreign = factory.Add(new PrescriptionDrug { ClinicId = -1 }).PrescriptionDrugId;
        Assert.Equal(400, await c.PostAsJsonAsync(Tpl + "Upsert/Upsert", new { name = "x", items = Items(foreign, "") }).Code());
        await c.DeleteAsync($"{Tpl}Delete/Delete/{id}");
        Assert.Empty((await c.Get(Tpl + "Search/Search?q=throat TPL")).Ints(T));
        Assert.Equal(400, await c.GetAsync($"{Tpl}GetById/GetById/{id}").Code());
    }

    [Fact]
    public async Task RecordPrescription_UpsertPrintAndDelete()
    {
        var drug = await Drug("Cataflam-rx");
        var recordId = factory.Add(new OperationRecord { ClinicId = 1, Doctor = new Doctor { ClinicId = 1, Name = "Dr. Rx" }, Date = new DateTime(2030, 3, 4),
            Patient = new() { ClinicId = 1, FullName = "Rx Patient" }, Operation = new() { ClinicId = 1 } }).OperationRecordId;
        var get = $"{Rx}GetByOperationRecord/GetByOperationRecord/{recordId}";
        foreach (var dose in new[] { "1x2", "1x3" })
            await c.Post(Rx + "Upsert/Upsert", new { operationRecordId = recordId, items = Items(drug, dose) });
        Assert.Equal("1x3", (await c.Get(get)).GetProperty("items").EnumerateArray().Single().Str("dose"));
        Assert.Equal(400, await c.DeleteAsync($"/PrescriptionDrug/delete/{drug}").Code());
        var print = await c.GetAsync($"{Rx}Print/Print/{recordId}?paperSize=A5&lang=ar").Text();
        Assert.All(new[] { "size: A5", "Rx Patient", "Dr. Rx", "2030-03-04", "Cataflam-rx 5 mg tablet", "الجرعة" }, text => Assert.Contains(text, print));
        Assert.Equal(400, await c.GetAsync($"{Rx}Print/Print/{recordId}?paperSize=Letter").Code());
        await c.DeleteAsync($"{Rx}Delete/Delete/{recordId}");
        Assert.Empty((await c.Get(get)).GetProperty("items").EnumerateArray());
    }
}
