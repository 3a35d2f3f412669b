using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.DrugSection;
using HealthyPlusModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class DrugExpenseTests(ApiFactory factory)
{
    private static async Task<int> Id(HttpResponseMessage response, string key) => (await response.Json()).GetProperty(key).GetInt32();

    private async Task<(HttpClient, JsonElement, int)> NewDrug(string name, string code)
    {
        var client = await factory.SignIn();
        var unitId = await Id(await client.PostAsJsonAsync("/Unit/insert", new { name = "box" }), "unitId");
        var units = new[] { new { unitId, price = 10m, conversionFactor = 1m }, new { unitId, price = 1m, conversionFactor = 10m } };
        return (client, await (await client.PostAsJsonAsync("/Drug/insert", new { name, code, drugUnit = units })).Json(), unitId);
    }

    private static int UnitId(JsonElement drug, int index) => drug.GetProperty("drugUnit")[index].GetProperty("drugUnitId").GetInt32();

    [Fact]
    public async Task DrugCrud_KeepsUnitsByIdAndStaysInTheClinic()
    {
        var (client, drug, unitId) = await NewDrug("Panadol", "P-100");
        var id = drug.GetProperty("drugId").GetInt32();
        var units = new object[] { new { drugUnitId = UnitId(drug, 0), unitId, price = 12m }, new { unitId, price = 3m } };
        (await client.PutAsJsonAsync("/Drug/edit", new { drugId = id, name = "Panadol Extra", drugUnit = units })).EnsureSuccessStatusCode();
        var after = await (await client.GetAsync($"/Drug/getbyid/{id}")).Json();
        Assert.Equal("Panadol Extra", after.GetProperty("name").GetString());
        Assert.Equal([UnitId(drug, 0), 12m], [UnitId(after, 0), after.GetProperty("drugUnit")[0].GetProperty("price").GetDecimal()]);
        Assert.Equal(2, after.GetProperty("drugUnit").GetArrayLength());
        Assert.NotEqual(UnitId(drug, 1), UnitId(after, 1));

        factory.CreateUser("drug-other", "other-pass", true, (PartTypeEnum.DrugPrice, PermissionTypeEnum.ListDrug));
        var other = await factory.SignIn("drug-other", "other-pass");
        Assert.Equal(HttpStatusCode.BadRequest, (await other.GetAsync($"/Drug/getbyid/{id}")).StatusCode);
        Assert.Empty((await (await other.GetAsync("/DrugPrice/Prices")).Json()).EnumerateArray());
        (await client.DeleteAsync($"/Drug/delete/{id}")).EnsureSuccessStatusCode();
        Assert.False(factory.Db(db => db.Set<DrugUnit>().Any(u => u.DrugId == id)));
    }

    [Fact]
    public async Task SearchAndSearchByTerm_MatchNameOrCode()
    {
        var (client, drug, _) = await NewDrug("Zyrtec-search", "ZY-7");
        var id = drug.GetProperty("drugId").GetInt32();
        var page = await (await client.PostAsJsonAsync("/Drug/Search", new { name = "zyrtec-SEARCH", page = 1, recordPerPage = 5 })).Json();
        Assert.Equal(1, page.GetProperty("total").GetInt32());
        Assert.Equal(id, page.GetProperty("data")[0].GetProperty("drugId").GetInt32());
        var byCode = await (await client.GetAsync("/Drug/SearchByTerm?term=ZY-7")).Json();
        Assert.Equal(id, byCode.EnumerateArray().Single().GetProperty("drugId").GetInt32());
    }

    [Fact]
    public async Task RemoveLockAndPrintBarcode_AnswerBadRequestForAnUnknownDrug()
    {
        var (client, drug, _) = await NewDrug("Locked", "LK-123");
        var id = drug.GetProperty("drugId").GetInt32();
        factory.Db(db => db.Set<Drug>().Where(d => d.DrugId == id).ExecuteUpdate(s => s.SetProperty(d => d.IsLocked, true)));
        (await client.GetAsync($"/Drug/RemoveLock/{id}")).EnsureSuccessStatusCode();
        Assert.False(factory.Db(db => db.Set<Drug>().Single(d => d.DrugId == id).IsLocked));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Drug/RemoveLock/999999")).StatusCode);

        var barcode = await client.GetAsync($"/Drug/PrintBarcode/{id}");
        Assert.Contains("<svg", await barcode.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Drug/PrintBarcode/999999")).StatusCode);
    }

    [Theory]
    [InlineData("/DrugPrice/UpdateUnitPrice")]
    [InlineData("/Drug/UpdateUnitPrice")]
    public async Task UpdateUnitPrice_ChangesOnePriceAndRejectsUnknownUnits(string route)
    {
        var (client, drug, _) = await NewDrug("Priced" + route, "PR");
        var unitId = UnitId(drug, 1);
        (await client.PutAsJsonAsync(route, new { drugUnitId = unitId, price = 7.5m })).EnsureSuccessStatusCode();
        var price = (await (await client.GetAsync("/DrugPrice/Prices")).Json()).EnumerateArray().Single(p => p.GetProperty("drugUnitId").GetInt32() == unitId);
        Assert.Equal(7.5m, price.GetProperty("price").GetDecimal());
        Assert.Equal("Priced" + route, price.GetProperty("drugName").GetString());
        var unknown = await client.PutAsJsonAsync(route, new { drugUnitId = 999999, price = 1m });
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains("not found", await unknown.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Expenses_MoveCashAndSearchAndExport()
    {
        var client = await factory.SignIn();
        var categoryId = await Id(await client.PostAsJsonAsync("/ExpenseCategory/insert", new { name = "Rent" }), "expenseCategoryId");
        var branchId = factory.Db(db => db.Set<ClinicBranch>().OrderBy(b => b.ClinicBranchId).First().ClinicBranchId);
        var expense = new { expenseCategoryId = categoryId, clinicBranchId = branchId, amount = 250m, date = new DateTime(2031, 5, 1), note = "May rent" };
        var id = await Id(await client.PostAsJsonAsync("/Expense/insert", expense), "expenseId");
        decimal[] Cash() => factory.Db(db => db.Set<ClinicMoneyTransaction>()
            .Where(t => t.TransactionType == MoneyTransactionTypeEnum.Expense && t.SourceId == id).Select(t => t.Amount).ToArray());
        Assert.Equal([-250m], Cash());
        await (await client.PutAsJsonAsync("/Expense/edit", new { expenseId = id, expenseCategoryId = categoryId, clinicBranchId = branchId, amount = 300m, expense.date, expense.note })).Json();
        Assert.Equal([-300m], Cash());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Expense/insert", new { expenseCategoryId = 999999, clinicBranchId = branchId })).StatusCode);
        var lockerless = factory.Db(db => db.Add(new ClinicBranch { ClinicId = 1, Name = "no locker" }).Entity is var b && db.SaveChanges() > 0 ? b.ClinicBranchId : 0);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Expense/insert", new { expenseCategoryId = categoryId, clinicBranchId = lockerless })).StatusCode);
        Assert.False(factory.Db(db => db.Set<Expense>().Any(e => e.ClinicBranchId == lockerless)));

        var search = new { expenseCategoryId = categoryId, dateFrom = new DateTime(2031, 1, 1) };
        var page = await (await client.PostAsJsonAsync("/Expense/Search", search)).Json();
        Assert.Equal(1, page.GetProperty("total").GetInt32());
        var html = await (await client.PostAsJsonAsync("/Expense/ExportExpenseReport", search)).Content.ReadAsStringAsync();
        Assert.Contains("المبلغ", html);
        Assert.Contains("May rent", html);

        (await client.DeleteAsync($"/Expense/delete/{id}")).EnsureSuccessStatusCode();
        Assert.Empty(Cash());
    }
}
