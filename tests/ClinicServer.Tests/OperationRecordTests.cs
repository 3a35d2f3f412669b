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
    private const string R = "/OperationRecord/", Bad = "BadRequest", Back = "/ReturnedOperationRecordReceipt/GetMaxReturnableAmount/GetMaxReturnableAmount/";
    private HttpClient c;
    private int patient, op, doctor;

    private async Task<int> Insert(decimal price, params object[] receipts)
    {
        c = await factory.SignIn();
        factory.Db(db =>
        {
            var (o, d, p) = (new Operation { ClinicId = 1, Name = "Peel" }, new Doctor { ClinicId = 1 }, new Patient { ClinicId = 1, FullName = "Rec Patient", Mobile = "+2010", CompanyId = 9 });
            db.AddRange(o, d, p, new DoctorOperationRatio { ClinicId = 1, Doctor = d, Operation = o, IsPercentage = true, Ratio = 10 });
            db.SaveChanges();
            return (op, doctor, patient) = (o.OperationId, d.DoctorId, p.PatientId);
        });
        return (await P(R + "insert", Rec(price, receipts))).GetProperty("operationRecordId").GetInt32();
    }

    private object Rec(decimal price, params object[] receipts) => new { operationRecordId = 0, clinicBranchId = 1, patientId = patient, operationId = op, doctorId = doctor,
        date = "2024-03-01T10:00:00", price, discount = 50, operationRecordReceipts = receipts };
    private async Task<JsonElement> P(string url, object body) => await (await c.PostAsJsonAsync(url, body)).Json();
    private async Task<JsonElement> G(string url) => await (await c.GetAsync(url)).Json();
    private async Task<string> S(Task<HttpResponseMessage> call) => (await call).StatusCode.ToString();
    private static string J(JsonElement e, params string[] names) => string.Join(" ", names.Select(n => e.GetProperty(n)));
    private async Task<string> Pay(int id) => string.Join(" ", (await G($"{R}GetPaymentsOfOperationRecord/{id}")).GetProperty("receipts").EnumerateArray().Select(r => r.GetProperty("allocated").GetDecimal().ToString("0.##")));
    private int Receipt(int id) => factory.Db(db => db.Set<OperationRecordReceipt>().Where(r => r.OperationRecordId == id).Min(r => r.OperationRecordReceiptId));
    private decimal Cash(int id, string type = "OperationRecordReceipt") => factory.Db(db => db.Set<ClinicMoneyTransaction>().Where(t => t.SourceId == id && t.TransactionType.ToString() == type).Sum(t => t.Amount));

    [Fact]
    public async Task Records_CashShareSearchTotalsEditDelete()
    {
        var id = await Insert(300, new { amount = 100 }, new { amount = 200, paymentMethod = 1 });
        var receipt = Receipt(id);
        Assert.Equal("25 250 0 9 100 150 100", $"{J(await G($"{R}getbyid/{id}"), "doctorRatio", "paid", "remaining", "patientCompanyId")} {await Pay(id)} {Cash(receipt)}");
        (await c.PostAsJsonAsync(R + "InsertList", new[] { Rec(100), Rec(150) })).EnsureSuccessStatusCode();
        Assert.Equal(Bad, await S(c.PostAsJsonAsync(R + "InsertList", new[] { Rec(100), Rec(9, new { amount = -1 }) })));
        (await c.GetAsync($"{R}ChangeIsDoctorCase?operationRecordId={id}&isDoctorCase=true")).EnsureSuccessStatusCode();
        Assert.Equal("1", J(await P(R + "Search", new { patientId = patient, isDoctorCase = true }), "total"));
        var total = await P(R + "SearchTotal", new { patientId = patient, dateFrom = "2024-03-01", dateTo = "2024-03-01" });
        Assert.Equal("550 250 150", J(total, "price", "paid", "remaining"));

        var edited = await (await c.PutAsJsonAsync(R + "edit", new { operationRecordId = id, clinicBranchId = 1, patientId = patient, operationId = op, doctorId = doctor,
            price = 300, discount = 100, operationRecordReceipts = new[] { new { operationRecordReceiptId = receipt, amount = 80 } } })).Json();
        Assert.Equal("20 80 80", $"{J(edited, "doctorRatio", "paid")} {Cash(receipt)}");
        (await c.DeleteAsync($"{R}delete/{id}")).EnsureSuccessStatusCode();
        Assert.Equal(0m, Cash(receipt));
    }

    [Fact]
    public async Task Returns_CappedAtReturnable_RefundFull_FixAllocation()
    {
        var id = await Insert(150, new { amount = 80, date = "2024-03-01" }, new { amount = 50, date = "2024-03-02" });
        var first = Receipt(id);
        Assert.Equal("80 20", await Pay(id));
        const string ins = "/ReturnedOperationRecordReceipt/insert";
        Assert.Equal(Bad, await S(c.PostAsJsonAsync(ins, new { operationRecordReceiptId = first, amount = 81 })));
        var ret = (await P(ins, new { operationRecordReceiptId = first, amount = 30 })).GetProperty("returnedOperationRecordReceiptId").GetInt32();
        Assert.Equal("50 -30 50 50", $"{await G(Back + first)} {Cash(ret, "ReturnedOperationRecordReceipt")} {await Pay(id)}");
        var missing = await c.GetAsync(Back + 0);
        Assert.Equal($"{Bad} Operation record receipt not found.", $"{missing.StatusCode} {await missing.Content.ReadAsStringAsync()}");

        factory.Db(db => db.Set<OperationRecord>().Where(r => r.OperationRecordId == id).ExecuteUpdate(s => s.SetProperty(r => r.Paid, 1)));
        Assert.Equal("100", J(await G($"{R}FixPaymentAllocation/{id}"), "paid"));
        Assert.Equal(2, (await P(R + "RefundFullProcedure", new { operationRecordId = id })).GetArrayLength());
        Assert.Equal("0 0 0", $"{await G(Back + first)} {await Pay(id)}");
    }

    [Fact]
    public async Task PrintsAndReport_WriteTheRecord()
    {
        var id = await Insert(200, new { amount = 75 });
        foreach (var print in new[] { "ExportLabel", "ExportReceipt", "ExportTicket" })
            Assert.Contains(print == "ExportReceipt" ? "<td>75" : "Rec Patient", await c.GetStringAsync($"{R}{print}/{id}"));
        Assert.Contains("Peel", await (await c.PostAsJsonAsync(R + "OperationRecordReport", new { patientId = patient })).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task FollowUp_TemplatesScheduleAndCancel()
    {
        var id = await Insert(100);
        var template = J(await P(R + "InsertFollowUpTemplate/FollowUpTemplate/Insert", new { operationId = op, text = "How are you?" }), "operationFollowUpMessageTemplateId");
        (await c.PutAsJsonAsync(R + "EditFollowUpTemplate/FollowUpTemplate/Edit", new { operationFollowUpMessageTemplateId = int.Parse(template), operationId = op, text = "Hi", daysAfter = 7 })).EnsureSuccessStatusCode();
        Assert.Equal("Hi", J((await G($"{R}GetFollowUpTemplatesForOperation/FollowUpTemplate/ForOperation/{op}"))[0], "text"));

        var s = R + "ScheduleFollowUpMessage/ScheduleFollowUpMessage";
        var m = await P(s, new { operationRecordId = id, operationFollowUpMessageTemplateId = int.Parse(template) });
        Assert.Equal("Hi +2010 2024-03-08T10:00:00", J(m, "message", "mobile", "sendDate"));
        Assert.Equal(Bad, await S(c.PostAsJsonAsync(s, new { operationRecordId = id })));
        var active = $"{R}GetScheduledFollowUpMessage/ScheduledFollowUpMessage/Active/{id}";
        var cancel = $"{R}CancelScheduledFollowUpMessage/ScheduledFollowUpMessage/Cancel/{J(m, "operationRecordScheduledMessageId")}";
        Assert.Equal(1, (await G(active)).GetArrayLength());
        (await c.PostAsync(cancel, null)).EnsureSuccessStatusCode();
        Assert.Equal($"{Bad} 0", $"{await S(c.PostAsync(cancel, null))} {(await G(active)).GetArrayLength()}");
        (await c.DeleteAsync($"{R}DeleteFollowUpTemplate/FollowUpTemplate/Delete/{template}")).EnsureSuccessStatusCode();
    }
}
