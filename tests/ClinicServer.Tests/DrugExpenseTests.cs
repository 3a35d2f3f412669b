/*
 * Tests drug and expense endpoints as the signed-in admin. NewDrug creates a unit and a drug with
 * two entries of that unit, factor 1 at price 10 and factor 10 at price 1, and returns the answer
 * with the unit id. Units reads the drug unit ids from a drug answer. Expense checks compare API
 * calls with the Expense-type transactions summed in the database, and isolation checks use a user
 * placed in a new clinic.
 */
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.DrugSection;
using Microsoft.EntityFrameworkCore;
using static HealthyPlusCore.Enums.MoneyTransactionTypeEnum;

namespace ClinicServer.Tests;

[Collection("api")]
public class DrugExpenseTests(ApiFactory fixture) : ApiTest(fixture)
{
    async Task<(JsonElement, int)> NewDrug(string name, string code)
    {
        var unitId = (await client.Post("/Unit/insert", new { name = "box" })).Int("unitId");
        // Both entries share one unit and differ only in price and conversion factor.
        var units = new[] { new { unitId, price = 10m, conversionFactor = 1m }, new { unitId, price = 1m, conversionFactor = 10m } };
        return (await client.Post("/Drug/insert", new { name, code, drugUnit = units }), unitId);
    }

    /// <summary>
    /// Ids come back in answer order; the tests take them to be in the order the units were sent.
    /// </summary>
    static int[] Units(JsonElement drug) => drug.GetProperty("drugUnit").Ints("drugUnitId");

    [Fact]
    public async Task DrugCrud_KeepsUnitsByIdSearchesAndStaysInTheClinic()
    {
        var (drug, unitId) = await NewDrug("Zyrtec-crud", "ZY-7");
        var id = drug.Int("drugId");
        // The name search ignores case, since "zyrtec-CRUD" finds "Zyrtec-crud".
        Assert.Equal(id, (await client.Post("/Drug/Search", new { name = "zyrtec-CRUD" })).Row().Int("drugId"));
        // SearchByTerm also matches the code, and exactly one drug is expected to have it.
        Assert.Equal([id], (await client.Get("/Drug/SearchByTerm?term=ZY-7")).Ints("drugId"));
        // The first unit keeps its drugUnitId; the second is sent without one, so after the edit
        // it must have a new id.
        var units = new object[] { new { drugUnitId = Units(drug)[0], unitId, price = 12m }, new { unitId, price = 3m } };
        await client.Put("/Drug/edit", new { drugId = id, name = "Panadol Extra", drugUnit = units });
        var after = Units(await client.Get($"/Drug/getbyid/{id}"));
        Assert.True(after.Length == 2 && after[0] == Units(drug)[0] && after[1] != Units(drug)[1]);
        // A user of a new clinic who may list drug prices gets 400 for this drug and an empty
        // price list.
        factory.CreateUser("drug-other", "other-pass", true, (PartTypeEnum.DrugPrice, PermissionTypeEnum.ListDrug));
        var other = await factory.SignIn("drug-other", "other-pass");
        Assert.Equal(400, await other.GetAsync($"/Drug/getbyid/{id}").Code());
        Assert.Empty((await other.Get("/DrugPrice/Prices")).Ints("drugUnitId"));
        await client.DeleteAsync($"/Drug/delete/{id}");
        // Deleting the drug leaves none of its units.
        Assert.False(factory.Db(db => db.Set<DrugUnit>().Any(u => u.DrugId == id)));
    }

    [Fact]
    public async Task RemoveLockAndPrintBarcode_AnswerBadRequestForAnUnknownDrug()
    {
        var id = (await NewDrug("Locked", "LK-123")).Item1.Int("drugId");
        // ExecuteUpdate sets the lock in the database without the API, so RemoveLock has something
        // to clear.
        factory.Db(db => db.Set<Drug>().Where(d => d.DrugId == id).ExecuteUpdate(s => s.SetProperty(d => d.IsLocked, true)));
        await client.GetAsync($"/Drug/RemoveLock/{id}");
        Assert.False(factory.Db(db => db.Set<Drug>().Single(d => d.DrugId == id).IsLocked));
        Assert.Contains("<svg", await client.GetAsync($"/Drug/PrintBarcode/{id}").Text());
        // No drug has id 999999, so both endpoints answer 400.
        Assert.Equal("400 400", $"{await client.GetAsync("/Drug/RemoveLock/999999").Code()} {await client.GetAsync("/Drug/PrintBarcode/999999").Code()}");
    }

    [Theory]
    [InlineData("/DrugPrice/UpdateUnitPrice")]
    [InlineData("/Drug/UpdateUnitPrice")]
    public async Task UpdateUnitPrice_ChangesOnePriceAndRejectsUnknownUnits(string route)
    {
        // The second unit, with factor 10 and price 1.
        var unitId = Units((await NewDrug("Priced", "PR")).Item1)[1];
        await client.PutAsJsonAsync(route, new { drugUnitId = unitId, price = 7.5m });
        // Str turns 7.5 into "7.5"; Single throws unless exactly one price row has this unit.
        Assert.Equal("7.5", (await client.Get("/DrugPrice/Prices")).EnumerateArray().Single(p => p.Int("drugUnitId") == unitId).Str("price"));
        var unknown = await client.PutAsJsonAsync(route, new { drugUnitId = 999999, price = 1m });
        Assert.Equal("BadRequest True", $"{unknown.StatusCode} {(await unknown.Content.ReadAsStringAsync()).Contains("not found")}");
    }

    [Fact]
    public async Task Expenses_MoveCashAndSearchAndExport()
    {
        var categoryId = (await client.Post("/ExpenseCategory/insert", new { name = "Rent" })).Int("expenseCategoryId");
        var expense = new { expenseId = 0, expenseCategoryId = categoryId, clinicBranchId = 1, amount = 250m, date = new DateTime(2031, 5, 1), note = "May rent" };
        var id = (await client.Post("/Expense/insert", expense)).Int("expenseId");
        // An insert books the negative amount, -250, and the edit changes it to -300 without
        // adding a second row.
        Assert.Equal(-250, factory.Cash(Expense, id));
        await client.Put("/Expense/edit", expense with { expenseId = id, amount = 300m });
        Assert.Equal(-300, factory.Cash(Expense, id));
        // A branch with no locker: an expense there answers 400, as does one with an unknown
        // category.
        var lockerless = factory.Add(new ClinicBranch { ClinicId = 1, Name = "no locker" }).ClinicBranchId;
        Assert.Equal("400 400", $"{await client.PostAsJsonAsync("/Expense/insert", expense with { expenseCategoryId = 999999 }).Code()} " +
            $"{await client.PostAsJsonAsync("/Expense/insert", expense with { clinicBranchId = lockerless }).Code()}");
        var search = new { expenseCategoryId = categoryId, dateFrom = new DateTime(2031, 1, 1) };
        // Only dateFrom bounds the search, and this new category holds just the one expense.
        Assert.Equal(1, (await client.Post("/Expense/Search", search)).Int("total"));
        var html = await client.PostAsJsonAsync("/Expense/ExportExpenseReport", search).Text();
        // The exported HTML must contain the fixed header text and the note.
        Assert.True(html.Contains("المبلغ") && html.Contains("May rent"));
        await client.DeleteAsync($"/Expense/delete/{id}");
        // After the delete, the expense's transactions sum to 0.
        Assert.Equal(0, factory.Cash(Expense, id));
    }
}
