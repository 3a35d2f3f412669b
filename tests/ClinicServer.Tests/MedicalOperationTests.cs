using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class MedicalOperationTests(ApiFactory factory)
{
    private HttpClient client;

    private async Task<HttpResponseMessage> Send(string method, string url, object body = null) =>
        await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : JsonContent.Create(body) });

    private async Task<JsonElement> Call(string method, string url, object body = null) => await (await Send(method, url, body)).Json();

    private int Patient(int clinicId = 1) => factory.Db(db =>
    {
        var patient = new Patient { ClinicId = clinicId, FullName = "P" };
        db.Add(patient);
        db.SaveChanges();
        return patient.PatientId;
    });

    private static object Op(int patientId, int id = 0, string diagnosis = null) => new { medicalOperationId = id, clinicBranchId = 1, patientId, date = DateTime.Today, diagnosis };

    private static int Id(JsonElement page) => page.GetProperty("medicalOperation").GetProperty("medicalOperationId").GetInt32();

    [Fact]
    public async Task FollowupPages_KeepVisits_AndRefuseForeignRecords()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var techniqueId = (await Call("POST", "/MP_FollowUpInfertilityTechnique/insert", new { name = "ICSI" })).GetProperty("mP_FollowUpInfertilityTechniqueId").GetInt32();
        foreach (var (name, key) in new[] { ("MP_AntenatalCare", "mP_AntenatalCareVisitId"), ("MP_FollowUpInfertility", "mP_FollowUpInfertilityVisitId"), ("MP_InfertilitySheet", "mP_InfertilitySheetFolliculometryId"), ("MP_DietHistory", "mP_DietHistoryFollowupId") })
        {
            var visit = new { date = DateTime.Today, note = "a", techniqueIds = new[] { techniqueId } };
            var page = await Call("POST", $"/api/{name}/Insert", new { medicalOperation = Op(patientId), followup = new[] { visit, visit } });
            var id = Id(page);
            var visits = page.GetProperty("followup").EnumerateArray().Select(v => v.GetProperty(key).GetInt32()).ToArray();
            Assert.Equal(id, Id(await Call("GET", $"/api/{name}/{id}")));

            var edited = await Call("PUT", $"/api/{name}/Edit", new { medicalOperation = Op(patientId, id, "done"), followup = new object[] { new Dictionary<string, object> { [key] = visits[0], ["date"] = DateTime.Today }, visit }, followup_Deleted = new[] { visits[1] } });
            Assert.Equal("done", edited.GetProperty("medicalOperation").GetProperty("diagnosis").GetString());
            var ids = edited.GetProperty("followup").EnumerateArray().Select(v => v.GetProperty(key).GetInt32()).ToArray();
            Assert.True(ids.Length == 2 && ids[0] == visits[0] && ids[1] > visits[1]);
            if (name == "MP_FollowUpInfertility")
                Assert.Equal(techniqueId, edited.GetProperty("followup")[1].GetProperty("techniqueIds")[0].GetInt32());

            var foreignVisit = new Dictionary<string, object> { [key] = 999999 };
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("PUT", $"/api/{name}/Edit", new { medicalOperation = Op(patientId, id), followup = new[] { foreignVisit } })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", $"/api/{name}/Insert", new { medicalOperation = Op(Patient(2)) })).StatusCode);
            (await Send("DELETE", $"/api/{name}/Delete/{id}")).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", $"/api/{name}/GetById/{id}")).StatusCode);
        }
        var refused = await Send("POST", "/api/MP_DietHistory/Insert", new { followup = Array.Empty<object>() });
        Assert.Contains("MedicalOperation is null", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SearchSuggestAndPrevious_FindThePatientsRecords()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var tag = Guid.NewGuid().ToString("N")[..8];
        await Call("POST", "/api/MP_AntenatalCare/Insert", new { medicalOperation = Op(patientId, diagnosis: "Anemia " + tag) });
        var last = Id(await Call("POST", "/api/MP_AntenatalCare/Insert", new { medicalOperation = Op(patientId, diagnosis: "Anemia " + tag) }));

        var found = await Call("POST", "/MedicalOperation/Search", new { patientId, medicalOperationTypeId = 3 });
        Assert.Equal(2, found.GetProperty("total").GetInt32());
        Assert.Equal(["Anemia " + tag], (await Call("POST", "/MedicalOperation/SuggestByTerm", new { field = "Diagnosis", term = "ANEMIA " + tag })).EnumerateArray().Select(v => v.GetString()));
        Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", "/MedicalOperation/SuggestByTerm", new { field = "CreatedId", term = "" })).StatusCode);
        Assert.Equal(last, (await Call("GET", $"/MedicalOperation/CheckPreviousMedicalOperation/3/{patientId}")).GetProperty("medicalOperationId").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", $"/MedicalOperation/CheckPreviousMedicalOperation/2/{patientId}")).StatusCode);
    }

    [Fact]
    public async Task ParseClinicalNote_FillsFieldsFromTheAiAnswer_AndPassesItsRefusalOn()
    {
        client = await factory.SignIn();
        var parsed = await Call("POST", "/MedicalOperation/ParseClinicalNote", new { note = "Anxious. C/O: acne. Dx: acne vulgaris. Plan: peel" });
        Assert.Equal(["acne", "acne vulgaris", "peel", "Anxious"], new[] { "complaint", "diagnosis", "treatment", "note" }.Select(f => parsed.GetProperty(f).GetString()));
        var refused = await Send("POST", "/MedicalOperation/ParseClinicalNote", new { note = " " });
        Assert.Equal("The clinical note is empty", (await refused.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
    }

    [Fact]
    public async Task CosmeticAndLaser_PagesRoundTrip()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var page = await Call("POST", "/MP_CosmeticProcedures/insert", new { medicalOperation = Op(patientId), cosmeticProcedure = new { procedure = "Botox", units = 20 }, followup = new[] { new { result = "good" } } });
        var id = Id(page);
        Assert.Equal("Botox", (await Call("GET", $"/MP_CosmeticProcedures/View/{id}")).GetProperty("cosmeticProcedure").GetProperty("procedure").GetString());
        var edited = await Call("PUT", "/MP_CosmeticProcedures/edit", new { medicalOperation = Op(patientId, id), cosmeticProcedure = new { procedure = "Filler" }, followup_Deleted = new[] { page.GetProperty("followup")[0].GetProperty("mP_CosmeticProcedureFollowupId").GetInt32() } });
        Assert.Equal(0, edited.GetProperty("followup").GetArrayLength());
        (await Send("DELETE", $"/MP_CosmeticProcedures/delete/{id}")).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", $"/MP_CosmeticProcedures/getbyid/{id}")).StatusCode);

        id = Id(await Call("POST", "/MP_Laser/insert", new { medicalOperation = Op(patientId), laser = new { area = "Legs", shots = 300 } }));
        await Call("PUT", "/MP_Laser/edit", new { medicalOperation = Op(patientId, id), laser = new { area = "Arms", shots = 250 } });
        var sessions = await Call("GET", $"/MP_Laser/getbypatientid/{patientId}");
        Assert.Equal("Arms", sessions.EnumerateArray().Single().GetProperty("laser").GetProperty("area").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await Send("DELETE", $"/MP_CosmeticProcedures/delete/{id}")).StatusCode);
        (await Send("DELETE", $"/MP_Laser/delete/{id}")).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await Send("GET", $"/MP_Laser/View/{id}")).StatusCode);
    }

    [Fact]
    public async Task InjectionMap_SavesReplaceMarksAndZones()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var id = Id(await Call("POST", "/MP_CosmeticProcedures/insert", new { medicalOperation = Op(patientId) }));
        var zones = (await Call("GET", "/MedicalOperation/GetBodyZones")).EnumerateArray().Select(z => z.GetProperty("bodyZoneId").GetInt32()).ToArray();
        var mark = new { bodyZoneId = zones[0], x = 0.4m, y = 0.2m, product = "Botox", units = 4m };
        await Call("POST", "/MedicalOperation/SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { mark, mark } });
        await Call("POST", "/MedicalOperation/SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { mark } });
        Assert.Equal(1, (await Call("GET", $"/MedicalOperation/GetInjectionMarksByMedicalOperation/{id}")).GetArrayLength());
        Assert.Equal(id, (await Call("POST", "/MedicalOperation/GetPatientInjectionMarks", new { patientId }))[0].GetProperty("medicalOperationId").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", "/MedicalOperation/SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { new { bodyZoneId = 999999 } } })).StatusCode);

        await Call("POST", "/MedicalOperation/SaveDietHistoryBodyZones", new { medicalOperationId = id, bodyZoneIds = new[] { zones[^1], zones[^1] } });
        Assert.Equal(zones[^1], (await Call("GET", $"/MedicalOperation/GetDietHistoryBodyZones/{id}")).EnumerateArray().Single().GetProperty("bodyZoneId").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await Send("GET", "/MedicalOperation/GetDietHistoryBodyZones/999999")).StatusCode);
    }

    [Fact]
    public async Task InfertilityLookups_Crud_AndAnInUseOneIsKept()
    {
        client = await factory.SignIn();
        foreach (var name in new[] { "Operation", "Technique", "TransferType" })
        {
            var url = "/MP_FollowUpInfertility" + name;
            var id = (await Call("POST", url + "/insert", new { name = "A" })).GetProperty($"mP_FollowUpInfertility{name}Id").GetInt32();
            await Call("PUT", url + "/edit", new Dictionary<string, object> { [$"mP_FollowUpInfertility{name}Id"] = id, ["name"] = "B" });
            Assert.Contains((await Call("GET", url + "/getall")).EnumerateArray(), l => l.GetProperty("name").GetString() == "B");
            if (name != "Technique")
                await Call("POST", "/api/MP_FollowUpInfertility/Insert", new { medicalOperation = Op(Patient()), followup = new[] { new Dictionary<string, object> { [$"mP_FollowUpInfertility{name}Id"] = id } } });
            Assert.Equal(name == "Technique" ? HttpStatusCode.OK : HttpStatusCode.BadRequest, (await Send("DELETE", $"{url}/delete/{id}")).StatusCode);
        }
    }
}
