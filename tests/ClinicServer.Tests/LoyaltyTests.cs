using System.Net;
using System.Net.Http.Json;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class LoyaltyTests(ApiFactory factory)
{
    private static async Task<int> Category(HttpClient client, string name) =>
        (await (await client.PostAsJsonAsync("/OperationCategory/insert", new { name })).Json()).GetProperty("operationCategoryId").GetInt32();

    private static async Task<System.Text.Json.JsonElement> Post(HttpClient client, string action, object body) =>
        await (await client.PostAsJsonAsync("/Loyalty/" + action, body)).Json();

    [Fact]
    public async Task UpsertRate_UpdatesByCategory_AndRefusesForeignCategories()
    {
        var client = await factory.SignIn();
        var category = await Category(client, "Rated");
        var first = await Post(client, "UpsertRate", new { operationCategoryId = category, pointsPerUnit = 1 });
        var second = await Post(client, "UpsertRate", new { operationCategoryId = category, pointsPerUnit = 2 });
        Assert.Equal(first.GetProperty("loyaltyOperationCategoryRateId").GetInt32(), second.GetProperty("loyaltyOperationCategoryRateId").GetInt32());
        var rates = (await (await client.GetAsync("/Loyalty/GetRates")).Json()).EnumerateArray().Where(r => r.GetProperty("operationCategoryId").GetInt32() == category);
        Assert.Equal(2m, Assert.Single(rates).GetProperty("pointsPerUnit").GetDecimal());

        factory.CreateUser("loyal-foreign", "pass", true);
        var other = await factory.SignIn("loyal-foreign", "pass");
        Assert.Equal(HttpStatusCode.NoContent, (await other.PostAsJsonAsync("/Loyalty/UpsertRate", new { operationCategoryId = category, pointsPerUnit = 5 })).StatusCode);
    }

    [Fact]
    public async Task Points_AreEarnedFromOperationRecordsAtTheCategoryRate_AndRedeemedWithinTheBalance()
    {
        var client = await factory.SignIn();
        var rated = await Category(client, "Earning");
        var unrated = await Category(client, "Plain");
        await Post(client, "UpsertRate", new { operationCategoryId = rated, pointsPerUnit = 0.1m });
        var patientId = factory.Db(db =>
        {
            var clinic = db.Set<Clinic>().OrderBy(c => c.ClinicId).First().ClinicId;
            var patient = new Patient { ClinicId = clinic, FullName = "Loyal" };
            var earning = new Operation { ClinicId = clinic, Name = "Botox", OperationCategoryId = rated };
            db.AddRange(
                new OperationRecord { ClinicId = clinic, Patient = patient, Operation = earning, Date = new DateTime(2024, 1, 1), Price = 1000, Discount = 200 },
                new OperationRecord { ClinicId = clinic, Patient = patient, Operation = earning, Date = new DateTime(2024, 2, 1), Price = 500 },
                new OperationRecord { ClinicId = clinic, Patient = patient, Operation = new Operation { ClinicId = clinic, Name = "Consult", OperationCategoryId = unrated }, Date = new DateTime(2024, 3, 1), Price = 900 });
            db.SaveChanges();
            return patient.PatientId;
        });
        Assert.Equal(130m, (await (await client.GetAsync($"/Loyalty/GetPatientBalance?patientId={patientId}")).Json()).GetDecimal());

        var refused = await Post(client, "Redeem", new { patientId, points = 131 });
        Assert.False(refused.GetProperty("success").GetBoolean());
        Assert.False(string.IsNullOrEmpty(refused.GetProperty("message").GetString()));
        Assert.False((await Post(client, "Redeem", new { patientId, points = -5 })).GetProperty("success").GetBoolean());
        Assert.Equal(100m, (await Post(client, "Redeem", new { patientId, points = 30 })).GetProperty("balance").GetDecimal());

        var summary = await (await client.GetAsync($"/Loyalty/GetPatientSummary?patientId={patientId}")).Json();
        Assert.Equal((130m, 30m, 100m), (summary.GetProperty("earned").GetDecimal(), summary.GetProperty("redeemed").GetDecimal(), summary.GetProperty("balance").GetDecimal()));
        var all = await (await client.GetAsync($"/Loyalty/GetPatientTransactions?patientId={patientId}")).Json();
        Assert.Equal(new[] { -30m, 50m, 80m }, all.EnumerateArray().Select(t => t.GetProperty("points").GetDecimal()));
        var paged = await (await client.GetAsync($"/Loyalty/GetPatientTransactions?patientId={patientId}&take=1&skip=1")).Json();
        Assert.Equal(50m, Assert.Single(paged.EnumerateArray()).GetProperty("points").GetDecimal());

        factory.CreateUser("loyal-other", "pass", true);
        var other = await factory.SignIn("loyal-other", "pass");
        Assert.Equal(0m, (await (await other.GetAsync($"/Loyalty/GetPatientBalance?patientId={patientId}")).Json()).GetDecimal());
        Assert.False((await Post(other, "Redeem", new { patientId, points = 1 })).GetProperty("success").GetBoolean());
    }
}
