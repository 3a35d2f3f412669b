/*
 * Hosts the clinic server through WebApplicationFactory on a database whose name is unique to each
 * factory instance, and gives tests helpers to reach that database and get bearer tokens. Db opens
 * a new DI scope per call, so each action gets its own DbContext. Token posts credentials to
 * /Token and returns the raw body, which SignIn puts in the Authorization header; SignInWith first
 * seeds a user through CreateUser. DisposeAsync drops the database before the host shuts down, and
 * the xUnit collection shares one factory across every class marked "api".
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.ClinicUserSection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClinicServer.Tests;

/// <summary>
/// Starts the real program on a fresh database of its own and signs clients in through /Token.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Token and SignIn use this password by default; the seeded admin account is expected to have
    /// it.
    /// </summary>
    public const string AdminPassword = "Admin@123";
    /// <summary>
    /// The "N" format drops the hyphens, so the name is the prefix plus 32 hex digits, new for each
    /// factory instance.
    /// </summary>
    private readonly string database = "clinic_test_" + Guid.NewGuid().ToString("N");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Host=127.0.0.1;Port=5432;Database={database};Username=clinic;Password=clinic");
    }

    /// <summary>
    /// The scope and its context are disposed when the call returns, so nothing is shared between
    /// calls and entities handed back are no longer tracked.
    /// </summary>
    public T Db<T>(Func<ClinicDbContext, T> action)
    {
        using var scope = Services.CreateScope();
        return action(scope.ServiceProvider.GetRequiredService<ClinicDbContext>());
    }

    public async Task<string> Token(string userName = "admin", string password = AdminPassword)
    {
        // The client carries no auth header. A non-success status throws, and the whole body is
        // returned as the token, which Claim later parses as a JWT.
        var response = await CreateClient().PostAsJsonAsync("/Token", new { userName, password });
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    public async Task<HttpClient> SignIn(string userName = "admin", string password = AdminPassword)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await Token(userName, password));
        return client;
    }

    /// <summary>Signs in a new user of the first clinic holding only the given permissions.</summary>
    public Task<HttpClient> SignInWith(params (PartTypeEnum, PermissionTypeEnum)[] permissions)
    {
        // A random Guid name keeps users from clashing across tests that share the database; the
        // user goes into the first clinic because newClinic is false.
        var userName = Guid.NewGuid().ToString();
        CreateUser(userName, "pass", false, permissions);
        return SignIn(userName, "pass");
    }

    /// <summary>
    /// The token is only read, not validated, and First throws if no claim of that type exists.
    /// </summary>
    public static string Claim(string token, string type) => new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.First(c => c.Type == type).Value;

    /// <summary>Adds a user (in a new clinic when asked) holding only the given permissions.</summary>
    public string CreateUser(string userName, string password, bool newClinic = false, params (PartTypeEnum, PermissionTypeEnum)[] permissions)
    {
        return Db(db =>
        {
            // The lowest ClinicId is read even when a new clinic follows, so at least one clinic
            // must exist or First throws.
            var clinicId = db.Set<Clinic>().OrderBy(c => c.ClinicId).First().ClinicId;
            if (newClinic)
            {
                // The new clinic is named after the user and saved at once, so its generated
                // ClinicId is known before the user refers to it.
                var clinic = new Clinic { Name = userName };
                db.Add(clinic);
                db.SaveChanges();
                clinicId = clinic.ClinicId;
            }
            var user = new ClinicUser
            {
                ClinicUserId = Guid.NewGuid().ToString(),
                ClinicId = clinicId,
                UserName = userName,
                Name = userName,
                IsActive = true,
                ClinicUserPermission = permissions.Select(p => new ClinicUserPermission { PartType = p.Item1, PermissionType = p.Item2 }).ToList()
            };
            // The hash uses ASP.NET Core Identity's PasswordHasher format, so /Token accepts this
            // password only if the server checks hashes that way.
            user.PasswordHash = new PasswordHasher<ClinicUser>().HashPassword(user, password);
            db.Add(user);
            db.SaveChanges();
            return user.ClinicUserId;
        });
    }

    public override async ValueTask DisposeAsync()
    {
        // The database is deleted through the app's own context while the host's services still
        // exist, and only then does base disposal stop the host.
        Db(db => db.Database.EnsureDeleted());
        await base.DisposeAsync();
    }
}

/// <summary>
/// All test classes in the "api" collection share one ApiFactory, and so one database, and xUnit
/// does not run them in parallel.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory>
{
}

public static class JsonExtensions
{
    public static async Task<JsonElement> Json(this HttpResponseMessage response)
    {
        // On failure the assertion message shows the numeric status and the response body, so the
        // server's error text appears in the test output.
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }
}
