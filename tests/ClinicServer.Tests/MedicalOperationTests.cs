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

    private Task<HttpResponseMessage> Send(string method, string url, object body = null) =>
        client.SendAsync(new(new HttpMethod(method), url) { Content = body == null ? null : JsonContent.Create(body) });

    private async Task<JsonElement> Call(string method, string url, object body = null) => await (await Send(method, url, body)).Json();

    private async Task<HttpStatusCode> Status(string method, string url, object body = null) => (await Send(method, url, body)).StatusCode;

    private int Patient(int clinicId = 1) => factory.Db(db =>
    {
        var patient = new Patient { ClinicId = clinicId };
        db.Add(patient);
        db.SaveChanges();
        return patient.PatientId;
    });

    private static object Op(int patientId, int id = 0, string diagnosis = null) => new { medicalOperationId = id, patientId, diagnosis };

    private static int Id(JsonElement page) => page.GetProperty("medicalOperation").GetProperty("medicalOperationId").GetInt32();

    private static int[] Keys(JsonElement page, string key) => page.GetProperty("followup").EnumerateArray().Select(v => v.GetProperty(key).GetInt32()).ToArray();

    [Fact]
    public async Task FollowupPages_KeepTheirVisits_AndRefuseForeignOnes()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var visit = new { note = "a", techniqueIds = new[] { 3, 7 } };
        foreach (var (url, key, view) in new[] { ("/api/MP_AntenatalCare", "mP_AntenatalCareVisitId", ""), ("/api/MP_FollowUpInfertility", "mP_FollowUpInfertilityVisitId", ""),
            ("/api/MP_InfertilitySheet", "mP_InfertilitySheetFolliculometryId", ""), ("/api/MP_DietHistory", "mP_DietHistoryFollowupId", ""), ("/MP_CosmeticProcedures", "mP_CosmeticProcedureFollowupId", "View/") })
        {
            var page = await Call("POST", url + "/Insert", new { medicalOperation = Op(patientId), followup = new[] { visit, visit }, cosmeticProcedure = new { procedure = "Botox" } });
            var (id, visits) = (Id(page), Keys(page, key));
            var kept = new Dictionary<string, object> { [key] = visits[0] };
            await Call("PUT", url + "/Edit", new { medicalOperation = Op(patientId, id), followup = new object[] { kept, visit }, followup_Deleted = new[] { visits[1] } });
            var got = await Call("GET", $"{url}/{view}{id}");
            var ids = Keys(got, key);
            Assert.True(ids.Length == 2 && ids[0] == visits[0] && ids[1] > visits[1]);
            Assert.True(!url.EndsWith("FollowUpInfertility") || got.GetProperty("followup")[1].GetProperty("techniqueIds")[1].GetInt32() == 7);

            kept[key] = 999999;
            Assert.Equal(HttpStatusCode.BadRequest, await Status("PUT", url + "/Edit", new { medicalOperation = Op(patientId, id), followup = new[] { kept } }));
            Assert.Equal(HttpStatusCode.BadRequest, await Status("POST", url + "/Insert", new { medicalOperation = Op(Patient(2)) }));
            (await Send("DELETE", $"{url}/Delete/{id}")).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.NotFound, await Status("GET", $"{url}/GetById/{id}"));
        }
        Assert.Contains("MedicalOperation is null", await (await Send("POST", "/api/MP_DietHistory/Insert", new { })).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task LaserSessions_ListByPatient()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var id = Id(await Call("POST", "/MP_Laser/insert", new { medicalOperation = Op(patientId), laser = new { area = "Legs" } }));
        await Call("PUT", "/MP_Laser/edit", new { medicalOperation = Op(patientId, id), laser = new { area = "Arms" } });
        Assert.Equal("Arms", (await Call("GET", $"/MP_Laser/getbypatientid/{patientId}")).EnumerateArray().Single().GetProperty("laser").GetProperty("area").GetString());
        Assert.Equal(id, Id(await Call("GET", $"/MP_Laser/getbyid/{id}")));
        (await Send("DELETE", $"/MP_Laser/delete/{id}")).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, await Status("GET", $"/MP_Laser/View/{id}"));
    }

    [Fact]
    public async Task SearchSuggestAndPrevious_FindThePatientsRecords()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var diagnosis = "Anemia " + Guid.NewGuid();
        await Call("POST", "/api/MP_AntenatalCare/Insert", new { medicalOperation = Op(patientId, diagnosis: diagnosis) });
        var last = Id(await Call("POST", "/api/MP_AntenatalCare/Insert", new { medicalOperation = Op(patientId, diagnosis: diagnosis) }));

        Assert.Equal(2, (await Call("POST", "/MedicalOperation/Search", new { patientId, medicalOperationTypeId = 3 })).GetProperty("total").GetInt32());
        Assert.Equal(diagnosis, (await Call("POST", "/MedicalOperation/SuggestByTerm", new { field = "Diagnosis", term = diagnosis.ToUpper() }))[0].GetString());
        Assert.Equal(HttpStatusCode.BadRequest, await Status("POST", "/MedicalOperation/SuggestByTerm", new { field = "CreatedId" }));
        Assert.Equal(last, (await Call("GET", $"/MedicalOperation/CheckPreviousMedicalOperation/3/{patientId}")).GetProperty("medicalOperationId").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, await Status("GET", $"/MedicalOperation/CheckPreviousMedicalOperation/2/{patientId}"));
    }

    [Fact]
    public async Task ParseClinicalNote_TakesTheAiAnswer_AndPassesItsRefusalOn()
    {
        client = await factory.SignIn();
        var parsed = await Call("POST", "/MedicalOperation/ParseClinicalNote", new { note = "Anxious. C/O: acne. Dx: acne vulgaris. Plan: peel" });
        Assert.Equal(["acne", "acne vulgaris", "peel", "Anxious"], new[] { "complaint", "diagnosis", "treatment", "note" }.Select(f => parsed.GetProperty(f).GetString()));
        var refused = await Send("POST", "/MedicalOperation/ParseClinicalNote", new { note = " " });
        Assert.Equal("{\"message\":\"The clinical note is empty\"}", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task InjectionMap_SavesReplaceMarksAndZones()
    {
        client = await factory.SignIn();
        var patientId = Patient();
        var id = Id(await Call("POST", "/MP_Laser/insert", new { medicalOperation = Op(patientId) }));
        var zone = (await Call("GET", "/MedicalOperation/GetBodyZones"))[0].GetProperty("bodyZoneId").GetInt32();
        var mark = new { bodyZoneId = zone, x = 0.4m, y = 0.2m };
        await Call("POST", "/MedicalOperation/SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { mark, mark } });
        await Call("POST", "/MedicalOperation/SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { mark } });
        Assert.Equal(1, (await Call("GET", $"/MedicalOperation/GetInjectionMarksByMedicalOperation/{id}")).GetArrayLength());
        Assert.Equal(id, (await Call("POST", "/MedicalOperation/GetPatientInjectionMarks", new { patientId }))[0].GetProperty("medicalOperationId").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, await Status("POST", "/MedicalOperation/SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { new { bodyZoneId = 999999 } } }));

        await Call("POST", "/MedicalOperation/SaveDietHistoryBodyZones", new { medicalOperationId = id, bodyZoneIds = new[] { zone, zone } });
        Assert.Equal(zone, (await Call("GET", $"/MedicalOperation/GetDietHistoryBodyZones/{id}")).EnumerateArray().Single().GetProperty("bodyZoneId").GetInt32());
    }

    [Fact]
    public async Task InfertilityLookups_Crud_AndAVisitKeepsItsLookup()
    {
        client = await factory.SignIn();
        foreach (var name in new[] { "Technique", "Operation", "TransferType" })
        {
            var (url, key) = ("/MP_FollowUpInfertility" + name, $"mP_FollowUpInfertility{name}Id");
            var id = (await Call("POST", url + "/insert", new { name = "A" })).GetProperty(key).GetInt32();
            await Call("PUT", url + "/edit", new Dictionary<string, object> { [key] = id, ["name"] = "B" });
            Assert.Contains((await Call("GET", url + "/getall")).EnumerateArray(), l => l.GetProperty("name").GetString() == "B");
            var used = name != "Technique";
            if (used)
                await Call("POST", "/api/MP_FollowUpInfertility/Insert", new { medicalOperation = Op(Patient()), followup = new[] { new Dictionary<string, object> { [key] = id } } });
            Assert.Equal(used ? HttpStatusCode.BadRequest : HttpStatusCode.OK, await Status("DELETE", $"{url}/delete/{id}"));
        }
    }
}
