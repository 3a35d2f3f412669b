/*
 * Gives the test project its global usings and two shared helpers. ApiTest signs in as admin
 * through xUnit's IAsyncLifetime before each test. Calls adds extension methods that send requests
 * with success asserted through Json, read status codes and text, pick fields from JSON answers,
 * and save or sum rows through the factory.
 */
global using System.Net.Http.Json;
global using System.Text.Json;
global using HealthyPlusCore.Enums.Table;
global using HealthyPlusModel.ClinicSection;
global using HealthyPlusModel.MedicalStaffSection;
global using HealthyPlusModel.OperationRecordSection;
global using HealthyPlusModel.OperationSection;
global using HealthyPlusModel.PatientSection;
global using Xunit;
using HealthyPlusCore.Enums;

namespace ClinicServer.Tests;

/// <summary>A test class signed in as the admin before each test.</summary>
public abstract class ApiTest(ApiFactory factory) : IAsyncLifetime
{
    protected readonly ApiFactory factory = factory;
    protected HttpClient client;

    /// <summary>
    /// xUnit builds a new test class instance for each test, so every test gets a freshly signed-in
    /// client.
    /// </summary>
    public async Task InitializeAsync() => client = await factory.SignIn();
    public Task DisposeAsync() => Task.CompletedTask;
}

/// <summary>Short forms the tests share: JSON answers (success asserted), status codes, fields as text, rows saved directly.</summary>
public static class Calls
{
    /// <summary>
    /// Get, Post and Put fail the test on any non-success status; Code and Text don't, so tests use
    /// them to check error answers.
    /// </summary>
    public static async Task<JsonElement> Get(this HttpClient client, string url) => await (await client.GetAsync(url)).Json();
    public static async Task<JsonElement> Post(this HttpClient client, string url, object body) => await (await client.PostAsJsonAsync(url, body)).Json();
    public static async Task<JsonElement> Put(this HttpClient client, string url, object body) => await (await client.PutAsJsonAsync(url, body)).Json();
    public static async Task<int> Code(this Task<HttpResponseMessage> call) => (int)(await call).StatusCode;
    public static async Task<string> Text(this Task<HttpResponseMessage> call) => await (await call).Content.ReadAsStringAsync();
    /// <summary>
    /// GetInt32 throws if the property is missing or not an integer.
    /// </summary>
    public static int Int(this JsonElement element, string name) => element.GetProperty(name).GetInt32();
    /// <summary>
    /// Takes the first row of a paged answer's data array and throws on an empty page.
    /// </summary>
    public static JsonElement Row(this JsonElement page) => page.GetProperty("data")[0];
    public static int[] Ints(this JsonElement list, string name) => list.EnumerateArray().Select(e => e.Int(name)).ToArray();

    /// <summary>
    /// Numbers go through decimal with "0.##", so 7.50 gives "7.5" and 50.0 gives "50"; other kinds
    /// use JsonElement.ToString, giving True/False for booleans. Values are joined by spaces, as in
    /// "0 False".
    /// </summary>
    public static string Str(this JsonElement element, params string[] names) => string.Join(" ", names.Select(name =>
        element.GetProperty(name) is var value && value.ValueKind == JsonValueKind.Number ? value.GetDecimal().ToString("0.##") : value.ToString()));

    public static T Add<T>(this ApiFactory factory, T entity) where T : class
    {
        // The context is disposed after saving, but the generated key is already set on the
        // returned entity.
        factory.Db(db => db.Add(entity).Context.SaveChanges());
        return entity;
    }

    /// <summary>
    /// Sums the amounts of one transaction type and source; the expense test expects 0 once its
    /// expense is deleted.
    /// </summary>
    public static decimal Cash(this ApiFactory factory, MoneyTransactionTypeEnum type, int sourceId) =>
        factory.Db(db => db.Set<ClinicMoneyTransaction>().Where(t => t.TransactionType == type && t.SourceId == sourceId).Sum(t => t.Amount));
}
