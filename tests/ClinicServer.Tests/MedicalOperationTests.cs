/*
 * Tests medical operation pages, each pairing a medicalOperation header with page data such as
 * follow-up visits, laser details, injection marks or lookups. The helpers add patients through
 * the factory, build the header body and pull ids out of the page JSON returned by insert and get.
 * The checks cover edits that keep, add and delete follow-up rows by id, refusal of foreign
 * patients and unknown ids, and lookups that cannot be deleted while in use.
 */
namespace ClinicServer.Tests;

[Collection("api")]
public class MedicalOperationTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string MedicalOperationRoute = "/MedicalOperation/";

    /// <summary>
    /// Clinic 2 gives a patient outside the caller's clinic.
    /// </summary>
    int Patient(int clinicId = 1) => factory.Add(new Patient { ClinicId = clinicId }).PatientId;
    /// <summary>
    /// An id of 0 makes the header a new record.
    /// </summary>
    static object MedicalOperation(int patientId, int id = 0, string diagnosis = null) => new { medicalOperationId = id, patientId, diagnosis };
    static int MedicalOperationId(JsonElement page) => page.GetProperty("medicalOperation").Int("medicalOperationId");
    static int[] Keys(JsonElement page, string key) => page.GetProperty("followup").Ints(key);

    [Fact]
    public async Task FollowupPages_KeepTheirVisits_AndRefuseForeignOnes()
    {
        var patientId = Patient();
        var visit = new { note = "a", techniqueIds = new[] { 3, 7 } };
        // Each tuple holds the page route, the id property of its follow-up rows and its read
        // prefix; only the cosmetic page reads through "View/".
        foreach (var (url, key, view) in new[] { ("/api/MP_AntenatalCare", "mP_AntenatalCareVisitId", ""), ("/api/MP_FollowUpInfertility", "mP_FollowUpInfertilityVisitId", ""),
            ("/api/MP_InfertilitySheet", "mP_InfertilitySheetFolliculometryId", ""), ("/api/MP_DietHistory", "mP_DietHistoryFollowupId", ""), ("/MP_CosmeticProcedures", "mP_CosmeticProcedureFollowupId", "View/") })
        {
            // Two identical visits become two follow-up rows with separate ids.
            var page = await client.Post(url + "/Insert", new { medicalOperation = MedicalOperation(patientId), followup = new[] { visit, visit } });
            var (id, visits) = (MedicalOperationId(page), Keys(page, key));
            var kept = new Dictionary<string, object> { [key] = visits[0] };
            // The edit keeps the first visit by sending its id, adds a visit without an id, and
            // lists the second id under followup_Deleted.
            await client.Put(url + "/Edit", new { medicalOperation = MedicalOperation(patientId, id), followup = new object[] { kept, visit },
                followup_Deleted = new[] { visits[1] } });
            var got = await client.Get($"{url}/{view}{id}");
            var ids = Keys(got, key);
            // The page then holds the kept id plus a new id higher than the deleted one.
            Assert.True(ids.Length == 2 && ids[0] == visits[0] && ids[1] > visits[1]);
            // Only the infertility follow-up page is checked for keeping the visit's technique
            // ids, 3 then 7.
            Assert.True(!url.EndsWith("FollowUpInfertility") || got.GetProperty("followup")[1].GetProperty("techniqueIds")[1].GetInt32() == 7);
            // A follow-up id with no such row makes the edit fail with 400. Inserting for a
            // clinic-2 patient also fails, and after the delete GetById answers 404.
            kept[key] = 999999;
            Assert.Equal("400 400 200 404",
                $"{await client.PutAsJsonAsync(url + "/Edit", new { medicalOperation = MedicalOperation(patientId, id), followup = new[] { kept } }).Code()} " +
                $"{await client.PostAsJsonAsync(url + "/Insert", new { medicalOperation = MedicalOperation(Patient(2)) }).Code()} " +
                $"{await client.DeleteAsync($"{url}/Delete/{id}").Code()} {await client.GetAsync($"{url}/GetById/{id}").Code()}");
        }
        Assert.Contains("MedicalOperation is null", await client.PostAsJsonAsync("/api/MP_DietHistory/Insert", new { }).Text());
    }

    [Fact]
    public async Task LaserSessions_ListByPatient()
    {
        var patientId = Patient();
        // Editing replaces the area, so the patient's list holds one session with "Arms".
        var id = MedicalOperationId(await client.Post("/MP_Laser/insert", new { medicalOperation = MedicalOperation(patientId), laser = new { area = "Legs" } }));
        await client.Put("/MP_Laser/edit", new { medicalOperation = MedicalOperation(patientId, id), laser = new { area = "Arms" } });
        Assert.Equal("Arms", (await client.Get($"/MP_Laser/getbypatientid/{patientId}")).EnumerateArray().Single().GetProperty("laser").Str("area"));
        // A user without rights on this page gets 403.
        Assert.Equal(403, await (await factory.SignInWith()).GetAsync($"/MP_Laser/getbyid/{id}").Code());
        Assert.Equal("200 404", $"{await client.DeleteAsync($"/MP_Laser/delete/{id}").Code()} {await client.GetAsync($"/MP_Laser/getbyid/{id}").Code()}");
    }

    [Fact]
    public async Task SearchSuggestAndPrevious_FindThePatientsRecords()
    {
        var patientId = Patient();
        var diagnosis = "Anemia " + Guid.NewGuid();
        await client.Post("/api/MP_AntenatalCare/Insert", new { medicalOperation = MedicalOperation(patientId, diagnosis: diagnosis) });
        var last = MedicalOperationId(await client.Post("/api/MP_AntenatalCare/Insert",
            new { medicalOperation = MedicalOperation(patientId, diagnosis: diagnosis) }));
        // The two antenatal inserts are found under type 3, and the unique diagnosis matches
        // SuggestByTerm even when upper-cased.
        Assert.Equal(2, (await client.Post(MedicalOperationRoute + "Search", new { patientId, medicalOperationTypeId = 3 })).Int("total"));
        Assert.Equal(diagnosis, (await client.Post(MedicalOperationRoute + "SuggestByTerm", new { field = "Diagnosis", term = diagnosis.ToUpper() }))[0].GetString());
        // The CreatedId field cannot be suggested on and gets 400.
        Assert.Equal(400, await client.PostAsJsonAsync(MedicalOperationRoute + "SuggestByTerm", new { field = "CreatedId" }).Code());
        // Returns the later of the two records for that type; type 2 has none for this patient and
        // answers 404.
        Assert.Equal(last, (await client.Get($"{MedicalOperationRoute}CheckPreviousMedicalOperation/3/{patientId}")).Int("medicalOperationId"));
        Assert.Equal(404, await client.GetAsync($"{MedicalOperationRoute}CheckPreviousMedicalOperation/2/{patientId}").Code());
        Assert.Equal(403, await (await factory.SignInWith()).GetAsync($"{MedicalOperationRoute}CheckPreviousMedicalOperation/3/{patientId}").Code());
    }

    [Fact]
    public async Task ParseClinicalNote_TakesTheAiAnswer_AndPassesItsRefusalOn()
    {
        // The note is split into complaint, diagnosis, treatment and the leftover note text.
        var parsed = await client.Post(MedicalOperationRoute + "ParseClinicalNote", new { note = "Anxious. C/O: acne. Dx: acne vulgaris. Plan: peel" });
        Assert.Equal("acne acne vulgaris peel Anxious", parsed.Str("complaint", "diagnosis", "treatment", "note"));
        // A whitespace-only note returns this exact message body.
        Assert.Equal("{\"message\":\"The clinical note is empty\"}", await client.PostAsJsonAsync(MedicalOperationRoute + "ParseClinicalNote",
            new { note = " " }).Text());
    }

    [Fact]
    public async Task InjectionMap_SavesReplaceMarksAndZones()
    {
        var patientId = Patient();
        var id = MedicalOperationId(await client.Post("/MP_Laser/insert", new { medicalOperation = MedicalOperation(patientId) }));
        var zone = (await client.Get(MedicalOperationRoute + "GetBodyZones"))[0].Int("bodyZoneId");
        var mark = new { bodyZoneId = zone, x = 0.4m, y = 0.2m };
        // Saving replaces a record's marks, so two marks followed by one leaves one, both by
        // record and for the patient.
        await client.Post(MedicalOperationRoute + "SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { mark, mark } });
        await client.Post(MedicalOperationRoute + "SavePatientInjectionMarks", new { medicalOperationId = id, marks = new[] { mark } });
        Assert.Equal(1, (await client.Get($"{MedicalOperationRoute}GetInjectionMarksByMedicalOperation/{id}")).GetArrayLength());
        Assert.Equal(1, (await client.Post(MedicalOperationRoute + "GetPatientInjectionMarks", new { patientId })).GetArrayLength());
        // A mark on an unknown zone id is refused with 400.
        Assert.Equal(400, await client.PostAsJsonAsync(MedicalOperationRoute + "SavePatientInjectionMarks", new { medicalOperationId = id,
            marks = new[] { new { bodyZoneId = 999999 } } }).Code());
        // The duplicated zone id is stored once.
        await client.Post(MedicalOperationRoute + "SaveDietHistoryBodyZones", new { medicalOperationId = id, bodyZoneIds = new[] { zone, zone } });
        Assert.Equal([zone], (await client.Get($"{MedicalOperationRoute}GetDietHistoryBodyZones/{id}")).Ints("bodyZoneId"));
    }

    [Fact]
    public async Task InfertilityLookups_Crud_AndAVisitKeepsItsLookup()
    {
        // Each infertility lookup is created, renamed and listed. Operation and TransferType
        // entries are then used by a follow-up visit, so deleting them gets 400, while the unused
        // Technique entry deletes with 200.
        foreach (var name in new[] { "Technique", "Operation", "TransferType" })
        {
            var (url, key) = ("/MP_FollowUpInfertility" + name, $"mP_FollowUpInfertility{name}Id");
            var id = (await client.Post(url + "/insert", new { name = "A" })).Int(key);
            await client.Put(url + "/edit", new Dictionary<string, object> { [key] = id, ["name"] = "B" });
            Assert.Contains((await client.Get(url + "/getall")).EnumerateArray(), l => l.Str("name") == "B");
            if (name != "Technique")
                await client.Post("/api/MP_FollowUpInfertility/Insert", new { medicalOperation = MedicalOperation(Patient()),
                    followup = new[] { new Dictionary<string, object> { [key] = id } } });
            Assert.Equal(name != "Technique" ? 400 : 200, await client.DeleteAsync($"{url}/delete/{id}").Code());
        }
    }
}
