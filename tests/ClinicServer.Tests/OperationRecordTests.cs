using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class OperationRecordTests(ApiFactory factory)
{
    private HttpClient c;
    private int branch, patient, op, doctor;

    private async Task Setup()
    {
        c = await factory.SignIn();
        factory.Db(db =>
        {
            branch = db.Set<ClinicBranch>().First().ClinicBranchId;
            var o = new Operation { ClinicId = 1, Name = "Peel" };
            var d = new Doctor { ClinicId = 1 };
            var p = new Patient { ClinicId = 1, FullName = "Rec Patient", Mobile = "+2010", CompanyId = 9 };
            db.AddRange(o, d, p);
            db.SaveChanges();
            db.Add(new DoctorOperationRatio { ClinicId = 1, DoctorId = d.DoctorId, OperationId = o.OperationId, IsPercentage = true, Ratio = 10 });
            (op, doctor, patient) = (o.OperationId, d.DoctorId, p.PatientId);
            return db.SaveChanges();
        });
    }

    private object Rec(decimal price, params object[] receipts) => new { operationRecordId = 0, clinicBranchId = branch, patientId = patient, operationId = op, doctorId = doctor,
        date = "2024-03-01T10:00:00", price, discount = 50, operationRecordReceipts = receipts };
    private async Task<JsonElement> P(string url, object body) => await (await c.PostAsJsonAsync(url, body)).Json();
    private async Task<JsonElement> G(string url) => await (await c.GetAsync(url)).Json();
    private static decimal D(JsonElement e, string name) => e.GetProperty(name).GetDecimal();
    private async Task<decimal[]> Allocated(int id) => (await G($"/OperationRecord/GetPaymentsOfOperationRecord/{id}")).GetProperty("receipts").EnumerateArray().Select(r => D(r, "allocated")).ToArray();
    private decimal Cash(int id, string type = "OperationRecordReceipt") => factory.Db(db => db.Set<ClinicMoneyTransaction>().Where(t => t.SourceId == id && t.TransactionType.ToString() == type).Sum(t => t.Amount));

    [Fact]
    public async Task Records_SaveMovesCashAndShare_SearchTotals_EditDelete()
    {
        await Setup();
        var rec = await P("/OperationRecord/insert", Rec(300, new { amount = 100 }, new { amount = 200, paymentMethod = 1 }));
        var id = rec.GetProperty("operationRecordId").GetInt32();
        Assert.Equal((25m, 250m, 0m, 9), (D(rec, "doctorRatio"), D(rec, "paid"), D(rec, "remaining"), rec.GetProperty("patientCompanyId").GetInt32()));
        Assert.Equal([100m, 150m], await Allocated(id));
        var receipt = rec.GetProperty("operationRecordReceipts")[0].GetProperty("operationRecordReceiptId").GetInt32();
        Assert.Equal(100m, Cash(receipt));

        (await c.PostAsJsonAsync("/OperationRecord/InsertList", new[] { Rec(100), Rec(150) })).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync("/OperationRecord/InsertList", new[] { Rec(100), Rec(9, new { amount = -1 }) })).StatusCode);
        (await c.GetAsync($"/OperationRecord/ChangeIsDoctorCase?operationRecordId={id}&isDoctorCase=true")).EnsureSuccessStatusCode();
        Assert.Equal(1, (await P("/OperationRecord/Search", new { patientId = patient, isDoctorCase = true })).GetProperty("total").GetInt32());
        var total = await P("/OperationRecord/SearchTotal", new { patientId = patient, dateFrom = "2024-03-01", dateTo = "2024-03-01" });
        Assert.Equal((3, 550m, 250m, 150m), (total.GetProperty("count").GetInt32(), D(total, "price"), D(total, "paid"), D(total, "remaining")));

        var edited = await (await c.PutAsJsonAsync("/OperationRecord/edit", new { operationRecordId = id, clinicBranchId = branch, patientId = patient, operationId = op, doctorId = doctor,
            price = 300, discount = 100, operationRecordReceipts = new[] { new { operationRecordReceiptId = receipt, amount = 80 } } })).Json();
        Assert.Equal((20m, 80m, 80m), (D(edited, "doctorRatio"), D(edited, "paid"), Cash(receipt)));
        (await c.DeleteAsync($"/OperationRecord/delete/{id}")).EnsureSuccessStatusCode();
        Assert.Equal(0m, Cash(receipt));
    }

    [Fact]
    public async Task Returns_CappedAtReturnable_RefundFull_FixAllocation()
    {
        await Setup();
        var rec = await P("/OperationRecord/insert", Rec(150, new { amount = 80, date = "2024-03-01" }, new { amount = 50, date = "2024-03-02" }));
        var id = rec.GetProperty("operationRecordId").GetInt32();
        var first = rec.GetProperty("operationRecordReceipts")[0].GetProperty("operationRecordReceiptId").GetInt32();
        Assert.Equal([80m, 20m], await Allocated(id));
        var url = "/ReturnedOperationRecordReceipt/insert";
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync(url, new { operationRecordReceiptId = first, amount = 81 })).StatusCode);
        var ret = (await P(url, new { operationRecordReceiptId = first, amount = 30 })).GetProperty("returnedOperationRecordReceiptId").GetInt32();
        Assert.Equal((50m, -30m), ((await G($"/ReturnedOperationRecordReceipt/GetMaxReturnableAmount/GetMaxReturnableAmount/{first}")).GetDecimal(), Cash(ret, "ReturnedOperationRecordReceipt")));
        Assert.Equal([50m, 50m], await Allocated(id));
        var missing = await c.GetAsync("/ReturnedOperationRecordReceipt/GetMaxReturnableAmount/GetMaxReturnableAmount/0");
        Assert.Equal((HttpStatusCode.BadRequest, "Operation record receipt not found."), (missing.StatusCode, await missing.Content.ReadAsStringAsync()));

        factory.Db(db => db.Set<OperationRecord>().Where(r => r.OperationRecordId == id).ExecuteUpdate(s => s.SetProperty(r => r.Paid, 1)));
        Assert.Equal(100m, D(await G($"/OperationRecord/FixPaymentAllocation/{id}"), "paid"));
        Assert.Equal([50m, 50m], (await P("/OperationRecord/RefundFullProcedure", new { operationRecordId = id })).EnumerateArray().Select(r => D(r, "amount")));
        Assert.Equal([0m, 0m], await Allocated(id));
    }

    [Fact]
    public async Task PrintsAndReport_WriteTheRecord()
    {
        await Setup();
        var id = (await P("/OperationRecord/insert", Rec(200, new { amount = 75 }))).GetProperty("operationRecordId").GetInt32();
        foreach (var print in new[] { "ExportLabel", "ExportReceipt", "ExportTicket" })
            Assert.Contains("Rec Patient", await c.GetStringAsync($"/OperationRecord/{print}/{id}"));
        Assert.Contains("<td>75", await c.GetStringAsync($"/OperationRecord/ExportReceipt/{id}"));
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync("/OperationRecord/ExportTicket/0")).StatusCode);
        Assert.Contains("Peel", await (await c.PostAsJsonAsync("/OperationRecord/OperationRecordReport", new { patientId = patient })).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task FollowUp_TemplatesScheduleAndCancel()
    {
        await Setup();
        var id = (await P("/OperationRecord/insert", Rec(100))).GetProperty("operationRecordId").GetInt32();
        var t = "/OperationRecord/InsertFollowUpTemplate/FollowUpTemplate/Insert";
        var template = (await P(t, new { operationId = op, text = "How are you?" })).GetProperty("operationFollowUpMessageTemplateId").GetInt32();
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync(t, new { operationId = 0 })).StatusCode);
        (await c.PutAsJsonAsync("/OperationRecord/EditFollowUpTemplate/FollowUpTemplate/Edit", new { operationFollowUpMessageTemplateId = template, operationId = op, text = "Hi", daysAfter = 7 })).EnsureSuccessStatusCode();
        Assert.Equal("Hi", (await G($"/OperationRecord/GetFollowUpTemplatesForOperation/FollowUpTemplate/ForOperation/{op}"))[0].GetProperty("text").GetString());

        var s = "/OperationRecord/ScheduleFollowUpMessage/ScheduleFollowUpMessage";
        var m = await P(s, new { operationRecordId = id, operationFollowUpMessageTemplateId = template });
        Assert.Equal("Hi +2010 2024-03-08T10:00:00", $"{m.GetProperty("message")} {m.GetProperty("mobile")} {m.GetProperty("sendDate")}");
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync(s, new { operationRecordId = id })).StatusCode);
        var active = $"/OperationRecord/GetScheduledFollowUpMessage/ScheduledFollowUpMessage/Active/{id}";
        var cancel = $"/OperationRecord/CancelScheduledFollowUpMessage/ScheduledFollowUpMessage/Cancel/{m.GetProperty("operationRecordScheduledMessageId")}";
        Assert.Equal(1, (await G(active)).GetArrayLength());
        (await c.PostAsync(cancel, null)).EnsureSuccessStatusCode();
        Assert.Equal((HttpStatusCode.BadRequest, 0), ((await c.PostAsync(cancel, null)).StatusCode, (await G(active)).GetArrayLength()));
        (await c.DeleteAsync($"/OperationRecord/DeleteFollowUpTemplate/FollowUpTemplate/Delete/{template}")).EnsureSuccessStatusCode();
    }
}
