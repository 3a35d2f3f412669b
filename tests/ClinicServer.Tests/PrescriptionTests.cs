using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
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
    private static int[] Ids(JsonElement list, string key) => list.EnumerateArray().Select(e => e.GetProperty(key).GetInt32()).ToArray();

    private async Task<int> Drug(HttpClient client, string name) =>
        (await (await client.PostAsJsonAsync("/PrescriptionDrug/insert", new { name, form = "tablet", strength = "500 mg" })).Json()).GetProperty("prescriptionDrugId").GetInt32();

    [Fact]
    public async Task DosesAndDrugs_CrudAndSearch_AndMedicinesAddIncludedIds()
    {
        var client = await factory.SignIn();
        var dose = await (await client.PostAsJsonAsync("/MedicineDose/insert", new { name = "1 tablet every 8 hours" })).Json();
        var doseId = dose.GetProperty("medicineDoseId").GetInt32();
        await (await client.PutAsJsonAsync("/MedicineDose/edit", new { medicineDoseId = doseId, name = "2 tablets every 12 HOURS" })).Json();
        Assert.Equal([doseId], Ids(await (await client.GetAsync("/MedicineDose/Search/Search?q=12 hours")).Json(), "medicineDoseId"));
        (await client.DeleteAsync($"/MedicineDose/delete/{doseId}")).EnsureSuccessStatusCode();

        var brufen = await Drug(client, "Brufen-med");
        var other = await Drug(client, "Zantac-med");
        Assert.Equal([brufen], Ids(await (await client.GetAsync("/PrescriptionDrug/Search/Search?q=BRUFEN-med")).Json(), "prescriptionDrugId"));
        Assert.Equal([brufen, other], Ids(await (await client.GetAsync($"/Medicine/SearchByTerm?term=brufen-MED&includeIds={other}")).Json(), "prescriptionDrugId"));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Medicine/SearchByTerm?term=x&includeIds=1,a")).StatusCode);
    }

    [Fact]
    public async Task Templates_UpsertReplacesItems_AndSoftDeleteHidesThem()
    {
        var client = await factory.SignIn();
        var drug = await Drug(client, "Augmentin-tpl");
        var template = await (await client.PostAsJsonAsync("/PrescriptionTemplate/Upsert/Upsert", new { name = "Sore throat tpl",
            items = new[] { new { prescriptionDrugId = drug, dose = "1x3", duration = "5 days" }, new { prescriptionDrugId = drug, dose = "1x2", duration = "2 days" } } })).Json();
        var id = template.GetProperty("prescriptionTemplateId").GetInt32();
        Assert.Equal("Augmentin-tpl", template.GetProperty("items")[1].GetProperty("prescriptionDrugName").GetString());
        await (await client.PostAsJsonAsync("/PrescriptionTemplate/Upsert/Upsert", new { prescriptionTemplateId = id, name = "Sore throat tpl",
            items = new[] { new { prescriptionDrugId = drug, dose = "1x1", duration = "7 days" } } })).Json();
        var stored = await (await client.GetAsync($"/PrescriptionTemplate/GetById/GetById/{id}")).Json();
        Assert.Equal("1x1", stored.GetProperty("items").EnumerateArray().Single().GetProperty("dose").GetString());
        Assert.Equal([id], Ids(await (await client.GetAsync("/PrescriptionTemplate/Search/Search?q=throat tpl")).Json(), "prescriptionTemplateId"));

        var foreign = factory.Db(db => db.Add(new PrescriptionDrug { ClinicId = -1, Name = "foreign" }).Entity is var d && db.SaveChanges() > 0 ? d.PrescriptionDrugId : 0);
        var bad = await client.PostAsJsonAsync("/PrescriptionTemplate/Upsert/Upsert", new { name = "bad", items = new[] { new { prescriptionDrugId = foreign } } });
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);

        (await client.DeleteAsync($"/PrescriptionTemplate/Delete/Delete/{id}")).EnsureSuccessStatusCode();
        Assert.Empty((await (await client.GetAsync("/PrescriptionTemplate/Search/Search?q=throat tpl")).Json()).EnumerateArray());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/PrescriptionTemplate/GetById/GetById/{id}")).StatusCode);
    }

    [Fact]
    public async Task RecordPrescription_UpsertPrintAndDelete()
    {
        var client = await factory.SignIn();
        var drug = await Drug(client, "Cataflam-rx");
        var recordId = factory.Db(db =>
        {
            var branch = db.Set<ClinicBranch>().OrderBy(b => b.ClinicBranchId).First();
            var doctor = new Doctor { ClinicId = branch.ClinicId, Name = "Dr. Rx" };
            db.Add(doctor);
            db.SaveChanges();
            var record = new OperationRecord { ClinicId = branch.ClinicId, ClinicBranchId = branch.ClinicBranchId, DoctorId = doctor.DoctorId, Date = new DateTime(2030, 3, 4),
                Patient = new Patient { ClinicId = branch.ClinicId, FullName = "Rx Patient" }, Operation = new Operation { ClinicId = branch.ClinicId, Name = "rx op" } };
            db.Add(record);
            db.SaveChanges();
            return record.OperationRecordId;
        });
        var empty = await (await client.GetAsync($"/OperationRecordPrescription/GetByOperationRecord/GetByOperationRecord/{recordId}")).Json();
        Assert.Empty(empty.GetProperty("items").EnumerateArray());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/OperationRecordPrescription/GetByOperationRecord/GetByOperationRecord/999999")).StatusCode);

        foreach (var dose in new[] { "1x2", "1x3" })
            await (await client.PostAsJsonAsync("/OperationRecordPrescription/Upsert/Upsert", new { operationRecordId = recordId, items = new[] { new { prescriptionDrugId = drug, dose } } })).Json();
        var stored = await (await client.GetAsync($"/OperationRecordPrescription/GetByOperationRecord/GetByOperationRecord/{recordId}")).Json();
        Assert.Equal("1x3", stored.GetProperty("items").EnumerateArray().Single().GetProperty("dose").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/PrescriptionDrug/delete/{drug}")).StatusCode);

        var print = await (await client.GetAsync($"/OperationRecordPrescription/Print/Print/{recordId}?paperSize=A5&lang=ar")).Content.ReadAsStringAsync();
        foreach (var text in new[] { "size: A5", "Rx Patient", "Dr. Rx", "2030-03-04", "Cataflam-rx 500 mg tablet", "1x3", "الجرعة" })
            Assert.Contains(text, print);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/OperationRecordPrescription/Print/Print/{recordId}?paperSize=Letter")).StatusCode);

        (await client.DeleteAsync($"/OperationRecordPrescription/Delete/Delete/{recordId}")).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/OperationRecordPrescription/Delete/Delete/{recordId}")).StatusCode);
    }
}
