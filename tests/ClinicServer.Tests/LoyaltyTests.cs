/*
 * Tests loyalty points per clinic. Each operation category has a rate, points are earned from a
 * patient's operation records at that rate, and redemption is limited by the balance. Users
 * without rights, or from another clinic, are expected to be unable to change rates or redeem, and
 * the other-clinic user sees no balance.
 */
namespace ClinicServer.Tests;

[Collection("api")]
public class LoyaltyTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string LoyaltyRoute = "/Loyalty/";

    async Task<int> Category(string name) => (await client.Post("/OperationCategory/insert", new { name })).Int("operationCategoryId");

    [Fact]
    public async Task UpsertRate_UpdatesByCategory_AndRefusesForeignCategories()
    {
        var category = await Category("Rated");
        var first = (await client.Post(LoyaltyRoute + "UpsertRate", new { operationCategoryId = category, pointsPerUnit = 1 })).Int("loyaltyOperationCategoryRateId");
        // Upserting the same category again returns the same rate id, so the row is updated rather
        // than added.
        Assert.Equal(first, (await client.Post(LoyaltyRoute + "UpsertRate", new { operationCategoryId = category, pointsPerUnit = 2 }))
            .Int("loyaltyOperationCategoryRateId"));
        Assert.Equal("2", (await client.Get(LoyaltyRoute + "GetRates")).EnumerateArray().Single(r => r.Int("operationCategoryId") == category)
            .Str("pointsPerUnit"));
        // A user without loyalty rights gets 403.
        Assert.Equal(403, await (await factory.SignInWith()).PostAsJsonAsync(LoyaltyRoute + "UpsertRate", new { operationCategoryId = category, pointsPerUnit = 5 }).Code());
        factory.CreateUser("loyal-foreign", "pass", true, (PartTypeEnum.Loyalty, PermissionTypeEnum.Update));
        // A user with loyalty update rights gets 204 with no rate id for this category. The other
        // test shows this same kind of user sees none of clinic 1's balance.
        Assert.Equal(204, await (await factory.SignIn("loyal-foreign", "pass")).PostAsJsonAsync(LoyaltyRoute + "UpsertRate",
            new { operationCategoryId = category, pointsPerUnit = 5 }).Code());
    }

    [Fact]
    public async Task Points_AreEarnedFromOperationRecordsAtTheCategoryRate_AndRedeemedWithinTheBalance()
    {
        var rated = await Category("Earning");
        await client.Post(LoyaltyRoute + "UpsertRate", new { operationCategoryId = rated, pointsPerUnit = 0.1m });
        var patient = new Patient { ClinicId = 1 };
        OperationRecord Record(int categoryId, int month, decimal price, decimal discount = 0) =>
            new() { ClinicId = 1, Patient = patient, Operation = new() { ClinicId = 1, OperationCategoryId = categoryId }, Date = new(2024, month, 1), Price = price, Discount = discount };
        var plain = await Category("Plain");
        // Rated records earn 0.1 per unit of price minus discount: (1000 − 200) × 0.1 = 80 and 500
        // × 0.1 = 50. The plain category has no rate and earns nothing, giving 130. Saving first
        // sets patient.PatientId for the query string.
        factory.Db(db => { db.AddRange(Record(rated, 1, 1000, 200), Record(rated, 2, 500), Record(plain, 3, 900)); return db.SaveChanges(); });
        var query = $"?patientId={patient.PatientId}";
        Assert.Equal(130, (await client.Get(LoyaltyRoute + "GetPatientBalance" + query)).GetDecimal());
        // 131 is one more than the balance, so the redeem fails with a non-empty message; negative
        // points also fail.
        var refused = await client.Post(LoyaltyRoute + "Redeem", new { patientId = patient.PatientId, points = 131 });
        Assert.Equal("False True", $"{refused.Str("success")} {refused.Str("message").Length > 0}");
        Assert.Equal("False", (await client.Post(LoyaltyRoute + "Redeem", new { patientId = patient.PatientId, points = -5 })).Str("success"));
        Assert.Equal("100", (await client.Post(LoyaltyRoute + "Redeem", new { patientId = patient.PatientId, points = 30 })).Str("balance"));
        Assert.Equal("130 30 100", (await client.Get(LoyaltyRoute + "GetPatientSummary" + query)).Str("earned", "redeemed", "balance"));
        // Listed newest first by date: the redemption, then February's 50, then January's 80. Take
        // and skip page this list, so skipping one gives 50.
        Assert.Equal("-30 50 80", string.Join(" ", (await client.Get(LoyaltyRoute + "GetPatientTransactions" + query))
            .EnumerateArray().Select(t => t.Str("points"))));
        Assert.Equal("50", (await client.Get(LoyaltyRoute + "GetPatientTransactions" + query + "&take=1&skip=1")).EnumerateArray().Single().Str("points"));
        Assert.Equal(403, await (await factory.SignInWith()).PostAsJsonAsync(LoyaltyRoute + "Redeem", new { patientId = patient.PatientId, points = 1 }).Code());
        factory.CreateUser("loyal-other", "pass", true, (PartTypeEnum.Loyalty, PermissionTypeEnum.Update));
        var other = await factory.SignIn("loyal-other", "pass");
        // The other-clinic user sees a balance of 0 and cannot redeem for this patient.
        Assert.Equal("0 False", $"{(await other.Get(LoyaltyRoute + "GetPatientBalance" + query)).GetDecimal()} " +
            $"{(await other.Post(LoyaltyRoute + "Redeem", new { patientId = patient.PatientId, points = 1 })).Str("success")}");
    }
}
