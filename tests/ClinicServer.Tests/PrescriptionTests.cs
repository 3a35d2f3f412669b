using System.Net;
using System.Net.Http.Json;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationRecordSection.Prescription;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class PrescriptionTests(ApiFactory factory)
{
    private const string Tpl = "/PrescriptionTemplate/", Rx = "/OperationRecordPrescription/", D = "prescriptionDrugId";

    private static async Task<int[]> Ids(HttpClient client, string url, string key) =>
        (await (await client.GetAsync(url)).Json()).EnumerateArray().Select(e => e.GetProperty(key).GetInt32()).ToArray();

    private static async Task<int> Drug(HttpClient client, string name) =>
        (await (await client.PostAsJsonAsync("/PrescriptionDrug/insert", new { name, form = "tablet", strength = "5 mg" })).Json()).GetProperty(D).GetInt32();

    private static object Items(int drug, string dose) => new[] { new { prescriptionDrugId = drug, dose } };

    [Fact]
    public async Task DosesDrugsAndMedicines_Search()
    {
        var client = await factory.SignIn();
        var dose = (await (await client.PostAsJsonAsync("/MedicineDose/insert", new { name = "1 tablet every 8 HOURS" })).Json()).GetProperty("medicineDoseId").GetInt32();
        Assert.Equal([dose], await Ids(client, "/MedicineDose/Search/Search?q=every 8 hours", "medicineDoseId"));
        (await client.DeleteAsync($"/MedicineDose/delete/{dose}")).EnsureSuccessStatusCode();

        var brufen = await Drug(client, "Brufen-med");
        var other = await Drug(client, "Zantac-med");
        Assert.Equal([brufen], await Ids(client, "/PrescriptionDrug/Search/Search?q=BRUFEN-med", D));
        Assert.Equal([brufen, other], await Ids(client, $"/Medicine/SearchByTerm?term=brufen-MED&includeIds={other}", D));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Medicine/SearchByTerm?includeIds=1,a")).StatusCode);
    }

    [Fact]
    public async Task Templates_UpsertReplacesItems_AndSoftDeleteHides()
    {
        var client = await factory.SignIn();
        var drug = await Drug(client, "Augmentin-tpl");
        var id = (await (await client.PostAsJsonAsync(Tpl + "Upsert/Upsert", new { name = "Throat tpl", items = Items(drug, "1x3") })).Json()).GetProperty("prescriptionTemplateId").GetInt32();
        await (await client.PostAsJsonAsync(Tpl + "Upsert/Upsert", new { prescriptionTemplateId = id, name = "Throat tpl", items = Items(drug, "1x1") })).Json();
        var item = (await (await client.GetAsync($"{Tpl}GetById/GetById/{id}")).Json()).GetProperty("items").EnumerateArray().Single();
        Assert.Equal(["1x1", "Augmentin-tpl"], [item.GetProperty("dose").GetString(), item.GetProperty("prescriptionDrugName").GetString()]);
        Assert.Equal([id], await Ids(client, Tpl + "Search/Search?q=throat TPL", "prescriptionTemplateId"));

        var foreign = factory.Db(db => db.Add(new PrescriptionDrug { ClinicId = -1 }).Entity is var d && db.SaveChanges() > 0 ? d.PrescriptionDrugId : 0);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(Tpl + "Upsert/Upsert", new { name = "x", items = Items(foreign, "") })).StatusCode);

        (await client.DeleteAsync($"{Tpl}Delete/Delete/{id}")).EnsureSuccessStatusCode();
        Assert.Empty(await Ids(client, Tpl + "Search/Search?q=throat TPL", "prescriptionTemplateId"));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"{Tpl}GetById/GetById/{id}")).StatusCode);
    }

    [Fact]
    public async Task RecordPrescription_UpsertPrintAndDelete()
    {
        var client = await factory.SignIn();
        var drug = await Drug(client, "Cataflam-rx");
        var recordId = factory.Db(db =>
        {
            var doctor = db.Add(new Doctor { ClinicId = 1, Name = "Dr. Rx" }).Entity;
            db.SaveChanges();
            var record = db.Add(new OperationRecord { ClinicId = 1, DoctorId = doctor.DoctorId, Date = new DateTime(2030, 3, 4),
                Patient = new Patient { ClinicId = 1, FullName = "Rx Patient" }, Operation = new Operation { ClinicId = 1 } }).Entity;
            db.SaveChanges();
            return record.OperationRecordId;
        });
        var get = $"{Rx}GetByOperationRecord/GetByOperationRecord/{recordId}";
        foreach (var dose in new[] { "1x2", "1x3" })
            await (await client.PostAsJsonAsync(Rx + "Upsert/Upsert", new { operationRecordId = recordId, items = Items(drug, dose) })).Json();
        Assert.Equal("1x3", (await (await client.GetAsync(get)).Json()).GetProperty("items").EnumerateArray().Single().GetProperty("dose").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/PrescriptionDrug/delete/{drug}")).StatusCode);

        var print = await (await client.GetAsync($"{Rx}Print/Print/{recordId}?paperSize=A5&lang=ar")).Content.ReadAsStringAsync();
        foreach (var text in new[] { "size: A5", "Rx Patient", "Dr. Rx", "2030-03-04", "Cataflam-rx 5 mg tablet", "الجرعة" })
            Assert.Contains(text, print);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"{Rx}Print/Print/{recordId}?paperSize=Letter")).StatusCode);

        (await client.DeleteAsync($"{Rx}Delete/Delete/{recordId}")).EnsureSuccessStatusCode();
        Assert.Empty((await (await client.GetAsync(get)).Json()).GetProperty("items").EnumerateArray());
    }
}
