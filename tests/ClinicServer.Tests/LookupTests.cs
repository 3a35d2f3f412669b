/*
 * Runs one create, edit, read, list and delete cycle against twelve clinic-owned lookup
 * controllers. It also checks that a second user gets 400 when reading or deleting the admin's
 * row. Two system lookups are only read. Unlike the other test classes, this one signs in per test
 * through the factory.
 */
using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class LookupTests(ApiFactory factory)
{
    [Theory]
    [InlineData("ClinicBank")]
    [InlineData("ExpenseCategory")]
    [InlineData("Occupation")]
    [InlineData("Surname")]
    [InlineData("PatientClassification")]
    [InlineData("PatientVisaType")]
    [InlineData("OperationCategory")]
    [InlineData("OperationRecordDiscountReason")]
    [InlineData("Device")]
    [InlineData("DrugCategory")]
    [InlineData("DrugCompany")]
    [InlineData("Unit")]
    public async Task Crud_WorksWithinTheCallersClinic(string controller)
    {
        var client = await factory.SignIn();
        // Builds the id property from the controller name: "ClinicBank" becomes "clinicBankId",
        // the name the insert returns and the edit expects.
        var key = char.ToLower(controller[0]) + controller[1..] + "Id";
        var id = (await (await client.PostAsJsonAsync($"/{controller}/insert", new { name = "first" })).Json()).GetProperty(key).GetInt32();
        (await client.PutAsJsonAsync($"/{controller}/edit", new Dictionary<string, object> { [key] = id, ["name"] = "second" })).EnsureSuccessStatusCode();
        Assert.Equal("second", (await (await client.GetAsync($"/{controller}/getbyid/{id}")).Json()).GetProperty("name").GetString());
        Assert.Contains((await (await client.GetAsync($"/{controller}/getall")).Json()).EnumerateArray(), e => e.GetProperty(key).GetInt32() == id);

        // The user name includes the controller, so each theory case creates its own user; this
        // user is refused the admin's row just as a foreign one would be.
        factory.CreateUser("other-" + controller, "other-pass", true);
        var other = await factory.SignIn("other-" + controller, "other-pass");
        Assert.Equal(HttpStatusCode.BadRequest, (await other.GetAsync($"/{controller}/getbyid/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await other.DeleteAsync($"/{controller}/delete/{id}")).StatusCode);

        (await client.DeleteAsync($"/{controller}/delete/{id}")).EnsureSuccessStatusCode();
        // Once the row is deleted, the owner gets the same 400 as the other user.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/{controller}/getbyid/{id}")).StatusCode);
    }

    [Theory]
    [InlineData("BookingStatus", "Booked")]
    [InlineData("MedicalOperationType", "Cosmetic")]
    public async Task SystemLookups_AnswerTheSeededRows(string controller, string first)
    {
        var client = await factory.SignIn();
        var rows = await (await client.GetAsync($"/{controller}/getall")).Json();
        // Expects the first row returned to be the given seeded name.
        Assert.Equal(first, rows[0].GetProperty("name").GetString());
    }
}
