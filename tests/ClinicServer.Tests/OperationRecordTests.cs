/*
 * Creates operation records through the API and checks doctor shares, receipt allocation,
 * cash-ledger entries, returns, refunds, prints, in-use delete refusals and scheduled follow-up
 * messages. Insert seeds a fresh operation, doctor with a 10% ratio, and patient, and stores their
 * ids in fields. Record and later calls read those fields, so Insert must run before them in every
 * test.
 */
using HealthyPlusCore.Enums;
using Microsoft.EntityFrameworkCore;

namespace ClinicServer.Tests;

[Collection("api")]
public class OperationRecordTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string RecordRoute = "/OperationRecord/", Back = "/ReturnedOperationRecordReceipt/GetMaxReturnableAmount/GetMaxReturnableAmount/";
    /// <summary>
    /// Set by Insert. Record reads them, and one test replaces operationId after Insert.
    /// </summary>
    int patient, operationId, doctor;

    async Task<int> Insert(decimal price, params object[] receipts)
    {
        // The ratio row is added together with the new operation and doctor, so their ids are only
        // read after factory.Add has saved them.
        var (newOperation, newDoctor) = (new Operation { ClinicId = 1, Name = "Peel" }, new Doctor { ClinicId = 1 });
        factory.Add(new DoctorOperationRatio { ClinicId = 1, Doctor = newDoctor, Operation = newOperation, IsPercentage = true, Ratio = 10 });
        (operationId, doctor, patient) = (newOperation.OperationId, newDoctor.DoctorId,
            factory.Add(new Patient { ClinicId = 1, FullName = "Rec Patient", Mobile = "+2010", CompanyId = 9 }).PatientId);
        return (await client.Post(RecordRoute + "insert", Record(price, receipts))).Int("operationRecordId");
    }

    /// <summary>
    /// Every record is dated 2024-03-01 10:00 with a discount of 50.
    /// </summary>
    object Record(decimal price, params object[] receipts) => new { clinicBranchId = 1, patientId = patient, operationId, doctorId = doctor,
        date = "2024-03-01T10:00:00", price, discount = 50, operationRecordReceipts = receipts };
    /// <summary>
    /// Joins each receipt's allocated amount, in the order the endpoint returns them.
    /// </summary>
    async Task<string> Pay(int id) => string.Join(" ", (await client.Get($"{RecordRoute}GetPaymentsOfOperationRecord/{id}"))
        .GetProperty("receipts").EnumerateArray().Select(r => r.Str("allocated")));
    decimal Cash(int id, MoneyTransactionTypeEnum type = MoneyTransactionTypeEnum.OperationRecordReceipt) => factory.Cash(type, id);
    /// <summary>
    /// The lowest receipt id is the record's first receipt.
    /// </summary>
    int Receipt(int id) => factory.Db(db => db.Set<OperationRecordReceipt>().Where(r => r.OperationRecordId == id).Min(r => r.OperationRecordReceiptId));

    [Fact]
    public async Task Records_CashShareSearchTotalsEditDelete()
    {
        var id = await Insert(300, new { amount = 100 }, new { amount = 200, paymentMethod = 1 });
        var receipt = Receipt(id);
        // Net is 250 (300 − 50), so the doctor's share is 25. The receipts of 100 and 200 are
        // allocated 100 and 150, since only 150 remained. Paid is 250, remaining 0, the company is
        // 9, and the first receipt's cash is 100.
        Assert.Equal("25 250 0 9 100 150 100", $"{(await client.Get($"{RecordRoute}getbyid/{id}")).Str("doctorRatio", "paid", "remaining", "patientCompanyId")} " +
            $"{await Pay(id)} {Cash(receipt)}");
        // The second list holds a receipt of −1 and is refused. The totals below show that none of
        // its rows were saved.
        Assert.Equal("200 400", $"{await client.PostAsJsonAsync(RecordRoute + "InsertList", new[] { Record(100), Record(150) }).Code()} " +
            $"{await client.PostAsJsonAsync(RecordRoute + "InsertList", new[] { Record(100), Record(9, new { amount = -1 }) }).Code()}");
        await client.GetAsync($"{RecordRoute}ChangeIsDoctorCase?operationRecordId={id}&isDoctorCase=true");
        Assert.Equal(1, (await client.Post(RecordRoute + "Search", new { patientId = patient, isDoctorCase = true })).Int("total"));
        // Price 550 = 300 + 100 + 150 from the first list. Remaining 150 = 0 + 50 + 100. The
        // refused list added nothing.
        Assert.Equal("550 250 150", (await client.Post(RecordRoute + "SearchTotal", new { patientId = patient, dateFrom = "2024-03-01", dateTo = "2024-03-01" }))
            .Str("price", "paid", "remaining"));
        var edited = await client.Put(RecordRoute + "edit", new { operationRecordId = id, clinicBranchId = 1, patientId = patient, operationId, doctorId = doctor,
            price = 300, discount = 100, operationRecordReceipts = new[] { new { operationRecordReceiptId = receipt, amount = 80 } } });
        // Net is now 200, so the share is 20. Only the first receipt is sent, reduced to 80, so
        // paid and cash both become 80.
        Assert.Equal("20 80 80", $"{edited.Str("doctorRatio", "paid")} {Cash(receipt)}");
        await client.DeleteAsync($"{RecordRoute}delete/{id}");
        Assert.Equal(0, Cash(receipt));
    }

    [Fact]
    public async Task Returns_CappedAtReturnable_RefundFull_FixAllocation()
    {
        // Net is 100 (150 − 50), so receipts of 80 and 50 are allocated 80 and 20.
        var id = await Insert(150, new { amount = 80, date = "2024-03-01" }, new { amount = 50, date = "2024-03-02" });
        var first = Receipt(id);
        const string returnRoute = "/ReturnedOperationRecordReceipt/insert";
        // 81 is more than the first receipt's 80, so the return is refused.
        Assert.Equal("80 20 400", $"{await Pay(id)} {await client.PostAsJsonAsync(returnRoute, new { operationRecordReceiptId = first, amount = 81 }).Code()}");
        var returnId = (await client.Post(returnRoute, new { operationRecordReceiptId = first, amount = 30 })).Int("returnedOperationRecordReceiptId");
        // After returning 30, the first receipt can still give back 50. The return is −30 in the
        // ledger, and allocation becomes 50 and 50.
        Assert.Equal("50 -30 50 50", $"{await client.Get(Back + first)} {Cash(returnId, MoneyTransactionTypeEnum.ReturnedOperationRecordReceipt)} {await Pay(id)}");
        var missing = await client.GetAsync(Back + 0);
        Assert.Equal("BadRequest Operation record receipt not found.", $"{missing.StatusCode} {await missing.Content.ReadAsStringAsync()}");
        // Corrupts Paid directly in the database so FixPaymentAllocation has to recompute it from
        // the receipts: 50 + 50 = 100.
        factory.Db(db => db.Set<OperationRecord>().Where(r => r.OperationRecordId == id).ExecuteUpdate(s => s.SetProperty(r => r.Paid, 1)));
        Assert.Equal("100", (await client.Get($"{RecordRoute}FixPaymentAllocation/{id}")).Str("paid"));
        // One refund is expected per receipt, and nothing is returnable or allocated afterwards.
        Assert.Equal(2, (await client.Post(RecordRoute + "RefundFullProcedure", new { operationRecordId = id })).GetArrayLength());
        Assert.Equal("0 0 0", $"{await client.Get(Back + first)} {await Pay(id)}");
    }

    [Fact]
    public async Task PrintsAndReport_WriteTheRecord()
    {
        var id = await Insert(200, new { amount = 75 });
        foreach (var print in new[] { "ExportLabel", "ExportReceipt", "ExportTicket" })
            Assert.Contains(print == "ExportReceipt" ? "<td>75" : "Rec Patient", await client.GetStringAsync($"{RecordRoute}{print}/{id}"));
        Assert.Contains("Peel", await client.PostAsJsonAsync(RecordRoute + "OperationRecordReport", new { patientId = patient }).Text());
    }

    [Fact]
    public async Task Delete_RefusesAnOperationOrExpenseCategoryStillInUse()
    {
        // Inserts a record with no receipts only to fill the patient and doctor fields. The
        // API-created operation then takes over operationId.
        await Insert(0);
        operationId = (await client.Post("/Operation/insert", new { name = "In use" })).Int("operationId");
        var id = (await client.Post(RecordRoute + "insert", Record(100, new { amount = 40 }))).Int("operationRecordId");
        var categoryId = (await client.Post("/ExpenseCategory/insert", new { name = "In use" })).Int("expenseCategoryId");
        var expense = (await client.Post("/Expense/insert", new { expenseCategoryId = categoryId, clinicBranchId = 1, amount = 20, date = "2001-01-01" })).Int("expenseId");
        // Both deletes are refused while the record and the expense use their rows. Both rows stay
        // readable, and their ledger entries stay at 40 and −20.
        Assert.Equal("400 400 200 200 40 -20", $"{await client.DeleteAsync($"/Operation/delete/{operationId}").Code()} " +
            $"{await client.DeleteAsync($"/ExpenseCategory/delete/{categoryId}").Code()} {await client.GetAsync($"{RecordRoute}getbyid/{id}").Code()} " +
            $"{await client.GetAsync($"/Expense/getbyid/{expense}").Code()} {Cash(Receipt(id))} {Cash(expense, MoneyTransactionTypeEnum.Expense)}");
    }

    [Fact]
    public async Task FollowUp_TemplatesScheduleSendWhenDueAndCancel()
    {
        var id = await Insert(100);
        var text = $"Hi {Guid.NewGuid():N}";
        var template = (await client.Post(RecordRoute + "InsertFollowUpTemplate/FollowUpTemplate/Insert", new { operationId, text = "How are you?" }))
            .Int("operationFollowUpMessageTemplateId");
        await client.PutAsJsonAsync(RecordRoute + "EditFollowUpTemplate/FollowUpTemplate/Edit",
            new { operationFollowUpMessageTemplateId = template, operationId, text, daysAfter = 7 });
        Assert.Equal(text, (await client.Get($"{RecordRoute}GetFollowUpTemplatesForOperation/FollowUpTemplate/ForOperation/{operationId}"))[0].Str("text"));
        var scheduleRoute = RecordRoute + "ScheduleFollowUpMessage/ScheduleFollowUpMessage";
        var message = await client.Post(scheduleRoute, new { operationRecordId = id, operationFollowUpMessageTemplateId = template });
        // A template seven days after the record turns 2024-03-01 10:00 into a send date of
        // 2024-03-08 10:00, addressed to the patient's mobile.
        Assert.Equal($"{text} +2010 2024-03-08T10:00:00", message.Str("message", "mobile", "sendDate"));
        // Scheduling with neither a template nor a message is refused.
        Assert.Equal(400, await client.PostAsJsonAsync(scheduleRoute, new { operationRecordId = id }).Code());
        var later = await client.Post(scheduleRoute, new { operationRecordId = id, message = "Later", sendDate = "2099-01-01" });
        // Asks the local message sink whether a message with this run's unique text was sent to
        // the patient's number.
        async Task<bool> Sent() => (await new HttpClient().Get("http://127.0.0.1:5091/messages?to=%2B2010")).EnumerateArray().Any(m => m.Str("text") == text);
        // Polls up to 50 times, 200 ms apart, for about 10 seconds at most.
        for (var i = 0; i < 50 && !await Sent(); i++)
            await Task.Delay(200);
        var active = $"{RecordRoute}GetScheduledFollowUpMessage/ScheduledFollowUpMessage/Active/{id}";
        Task<int> Cancel(JsonElement m) => client.PostAsync($"{RecordRoute}CancelScheduledFollowUpMessage/ScheduledFollowUpMessage/Cancel/{m.Int("operationRecordScheduledMessageId")}", null).Code();
        // Only the later message is still active. Cancelling the sent one is refused, the first
        // cancel of the later one succeeds and the second is refused, which leaves nothing active.
        Assert.Equal("True Later 400 200 400 0", $"{await Sent()} {(await client.Get(active))[0].Str("message")} {await Cancel(message)} {await Cancel(later)} " +
            $"{await Cancel(later)} {(await client.Get(active)).GetArrayLength()}");
        Assert.Equal(200, await client.DeleteAsync($"{RecordRoute}DeleteFollowUpTemplate/FollowUpTemplate/Delete/{template}").Code());
    }
}
