using HealthyPlusModel.OperationRecordSection.Prescription;

namespace ClinicServer.Tests;

[Collection("api")]
public class PrescriptionTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string Tpl = "/PrescriptionTemplate/", Rx = "/OperationRecordPrescription/", D = "prescriptionDrugId", T = "prescriptionTemplateId";

    async Task<int> Drug(string name) => (await client.Post("/PrescriptionDrug/insert", new { name, form = "tablet", strength = "5 mg" })).Int(D);
    static object Items(int drug, string dose) => new[] { new { prescriptionDrugId = drug, dose } };

    [Fact]
    public async Task DosesDrugsAndMedicines_Search()
    {
        var dose = (await client.Post("/MedicineDose/insert", new { name = "1 tablet every 8 HOURS" })).Int("medicineDoseId");
        Assert.Equal([dose], (await client.Get("/MedicineDose/Search/Search?q=every 8 hours")).Ints("medicineDoseId"));
        Assert.Equal(200, await client.DeleteAsync($"/MedicineDose/delete/{dose}").Code());
        var (brufen, other) = (await Drug("Brufen-med"), await Drug("Zantac-med"));
        Assert.Equal([brufen], (await client.Get("/PrescriptionDrug/Search/Search?q=BRUFEN-med")).Ints(D));
        Assert.Equal([brufen, other], (await client.Get($"/Medicine/SearchByTerm?term=brufen-MED&includeIds={other}")).Ints(D));
        Assert.Equal(400, await client.GetAsync("/Medicine/SearchByTerm?includeIds=1,a").Code());
    }

    [Fact]
    public async Task Templates_UpsertReplacesItems_AndSoftDeleteHides()
    {
        var drug = await Drug("Augmentin-tpl");
        var id = (await client.Post(Tpl + "Upsert/Upsert", new { name = "Throat tpl", items = Items(drug, "1x3") })).Int(T);
        await client.Post(Tpl + "Upsert/Upsert", new { prescriptionTemplateId = id, name = "Throat tpl", items = Items(drug, "1x1") });
        Assert.Equal("1x1 Augmentin-tpl", (await client.Get($"{Tpl}GetById/GetById/{id}")).GetProperty("items").EnumerateArray().Single().Str("dose", "prescriptionDrugName"));
        Assert.Equal([id], (await client.Get(Tpl + "Search/Search?q=throat TPL")).Ints(T));
        var foreign = factory.Add(new PrescriptionDrug { ClinicId = -1 }).PrescriptionDrugId;
        Assert.Equal(400, await client.PostAsJsonAsync(Tpl + "Upsert/Upsert", new { name = "x", items = Items(foreign, "") }).Code());
        await client.DeleteAsync($"{Tpl}Delete/Delete/{id}");
        Assert.Empty((await client.Get(Tpl + "Search/Search?q=throat TPL")).Ints(T));
        Assert.Equal(400, await client.GetAsync($"{Tpl}GetById/GetById/{id}").Code());
    }

    [Fact]
    public async Task RecordPrescription_UpsertPrintAndDelete()
    {
        var drug = await Drug("Cataflam-rx");
        var recordId = factory.Add(new OperationRecord { ClinicId = 1, Doctor = new Doctor { ClinicId = 1, Name = "Dr. Rx" }, Date = new DateTime(2030, 3, 4),
            Patient = new() { ClinicId = 1, FullName = "Rx Patient" }, Operation = new() { ClinicId = 1 } }).OperationRecordId;
        var get = $"{Rx}GetByOperationRecord/GetByOperationRecord/{recordId}";
        foreach (var dose in new[] { "1x2", "1x3" })
            await client.Post(Rx + "Upsert/Upsert", new { operationRecordId = recordId, items = Items(drug, dose) });
        Assert.Equal("1x3", (await client.Get(get)).GetProperty("items").EnumerateArray().Single().Str("dose"));
        Assert.Equal(400, await client.DeleteAsync($"/PrescriptionDrug/delete/{drug}").Code());
        var print = await client.GetAsync($"{Rx}Print/Print/{recordId}?paperSize=A5&lang=ar").Text();
        Assert.All(new[] { "size: A5", "Rx Patient", "Dr. Rx", "2030-03-04", "Cataflam-rx 5 mg tablet", "الجرعة" }, text => Assert.Contains(text, print));
        Assert.Equal(400, await client.GetAsync($"{Rx}Print/Print/{recordId}?paperSize=Letter").Code());
        await client.DeleteAsync($"{Rx}Delete/Delete/{recordId}");
        Assert.Empty((await client.Get(get)).GetProperty("items").EnumerateArray());
    }
}
