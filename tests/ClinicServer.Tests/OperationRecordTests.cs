using HealthyPlusCore.Enums;
using Microsoft.EntityFrameworkCore;

namespace ClinicServer.Tests;

[Collection("api")]
public class OperationRecordTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string R = "/OperationRecord/", Back = "/ReturnedOperationRecordReceipt/GetMaxReturnableAmount/GetMaxReturnableAmount/";
    int patient, op, doctor;

    async Task<int> Insert(decimal price, params object[] receipts)
    {
        var (o, d) = (new Operation { ClinicId = 1, Name = "Peel" }, new Doctor { ClinicId = 1 });
        factory.Add(new DoctorOperationRatio { ClinicId = 1, Doctor = d, Operation = o, IsPercentage = true, Ratio = 10 });
        (op, doctor, patient) = (o.OperationId, d.DoctorId, factory.Add(new Patient { ClinicId = 1, FullName = "Rec Patient", Mobile = "+2010", CompanyId = 9 }).PatientId);
        return (await client.Post(R + "insert", Rec(price, receipts))).Int("operationRecordId");
    }

    object Rec(decimal price, params object[] receipts) => new { clinicBranchId = 1, patientId = patient, operationId = op, doctorId = doctor,
        date = "2024-03-01T10:00:00", price, discount = 50, operationRecordReceipts = receipts };
    async Task<string> Pay(int id) => string.Join(" ", (await client.Get($"{R}GetPaymentsOfOperationRecord/{id}")).GetProperty("receipts").EnumerateArray().Select(r => r.Str("allocated")));
    decimal Cash(int id, MoneyTransactionTypeEnum type = MoneyTransactionTypeEnum.OperationRecordReceipt) => factory.Cash(type, id);
    int Receipt(int id) => factory.Db(db => db.Set<OperationRecordReceipt>().Where(r => r.OperationRecordId == id).Min(r => r.OperationRecordReceiptId));

    [Fact]
    public async Task Records_CashShareSearchTotalsEditDelete()
    {
        var id = await Insert(300, new { amount = 100 }, new { amount = 200, paymentMethod = 1 });
        var receipt = Receipt(id);
        Assert.Equal("25 250 0 9 100 150 100", $"{(await client.Get($"{R}getbyid/{id}")).Str("doctorRatio", "paid", "remaining", "patientCompanyId")} {await Pay(id)} {Cash(receipt)}");
        Assert.Equal("200 400", $"{await client.PostAsJsonAsync(R + "InsertList", new[] { Rec(100), Rec(150) }).Code()} {await client.PostAsJsonAsync(R + "InsertList", new[] { Rec(100), Rec(9, new { amount = -1 }) }).Code()}");
        await client.GetAsync($"{R}ChangeIsDoctorCase?operationRecordId={id}&isDoctorCase=true");
        Assert.Equal(1, (await client.Post(R + "Search", new { patientId = patient, isDoctorCase = true })).Int("total"));
        Assert.Equal("550 250 150", (await client.Post(R + "SearchTotal", new { patientId = patient, dateFrom = "2024-03-01", dateTo = "2024-03-01" })).Str("price", "paid", "remaining"));
        var edited = await client.Put(R + "edit", new { operationRecordId = id, clinicBranchId = 1, patientId = patient, operationId = op, doctorId = doctor,
            price = 300, discount = 100, operationRecordReceipts = new[] { new { operationRecordReceiptId = receipt, amount = 80 } } });
        Assert.Equal("20 80 80", $"{edited.Str("doctorRatio", "paid")} {Cash(receipt)}");
        await client.DeleteAsync($"{R}delete/{id}");
        Assert.Equal(0, Cash(receipt));
    }

    [Fact]
    public async Task Returns_CappedAtReturnable_RefundFull_FixAllocation()
    {
        var id = await Insert(150, new { amount = 80, date = "2024-03-01" }, new { amount = 50, date = "2024-03-02" });
        var first = Receipt(id);
        const string ins = "/ReturnedOperationRecordReceipt/insert";
        Assert.Equal("80 20 400", $"{await Pay(id)} {await client.PostAsJsonAsync(ins, new { operationRecordReceiptId = first, amount = 81 }).Code()}");
        var ret = (await client.Post(ins, new { operationRecordReceiptId = first, amount = 30 })).Int("returnedOperationRecordReceiptId");
        Assert.Equal("50 -30 50 50", $"{await client.Get(Back + first)} {Cash(ret, MoneyTransactionTypeEnum.ReturnedOperationRecordReceipt)} {await Pay(id)}");
        var missing = await client.GetAsync(Back + 0);
        Assert.Equal("BadRequest Operation record receipt not found.", $"{missing.StatusCode} {await missing.Content.ReadAsStringAsync()}");
        factory.Db(db => db.Set<OperationRecord>().Where(r => r.OperationRecordId == id).ExecuteUpdate(s => s.SetProperty(r => r.Paid, 1)));
        Assert.Equal("100", (await client.Get($"{R}FixPaymentAllocation/{id}")).Str("paid"));
        Assert.Equal(2, (await client.Post(R + "RefundFullProcedure", new { operationRecordId = id })).GetArrayLength());
        Assert.Equal("0 0 0", $"{await client.Get(Back + first)} {await Pay(id)}");
    }

    [Fact]
    public async Task PrintsAndReport_WriteTheRecord()
    {
        var id = await Insert(200, new { amount = 75 });
        foreach (var print in new[] { "ExportLabel", "ExportReceipt", "ExportTicket" })
            Assert.Contains(print == "ExportReceipt" ? "<td>75" : "Rec Patient", await client.GetStringAsync($"{R}{print}/{id}"));
        Assert.Contains("Peel", await client.PostAsJsonAsync(R + "OperationRecordReport", new { patientId = patient }).Text());
    }

    [Fact]
    public async Task FollowUp_TemplatesScheduleAndCancel()
    {
        var id = await Insert(100);
        var template = (await client.Post(R + "InsertFollowUpTemplate/FollowUpTemplate/Insert", new { operationId = op, text = "How are you?" })).Int("operationFollowUpMessageTemplateId");
        await client.PutAsJsonAsync(R + "EditFollowUpTemplate/FollowUpTemplate/Edit", new { operationFollowUpMessageTemplateId = template, operationId = op, text = "Hi", daysAfter = 7 });
        Assert.Equal("Hi", (await client.Get($"{R}GetFollowUpTemplatesForOperation/FollowUpTemplate/ForOperation/{op}"))[0].Str("text"));
        var s = R + "ScheduleFollowUpMessage/ScheduleFollowUpMessage";
        var m = await client.Post(s, new { operationRecordId = id, operationFollowUpMessageTemplateId = template });
        Assert.Equal("Hi +2010 2024-03-08T10:00:00", m.Str("message", "mobile", "sendDate"));
        Assert.Equal(400, await client.PostAsJsonAsync(s, new { operationRecordId = id }).Code());
        var active = $"{R}GetScheduledFollowUpMessage/ScheduledFollowUpMessage/Active/{id}";
        var cancel = $"{R}CancelScheduledFollowUpMessage/ScheduledFollowUpMessage/Cancel/{m.Int("operationRecordScheduledMessageId")}";
        Assert.Equal("1 200 400 0", $"{(await client.Get(active)).GetArrayLength()} {await client.PostAsync(cancel, null).Code()} {await client.PostAsync(cancel, null).Code()} {(await client.Get(active)).GetArrayLength()}");
        Assert.Equal(200, await client.DeleteAsync($"{R}DeleteFollowUpTemplate/FollowUpTemplate/Delete/{template}").Code());
    }
}
