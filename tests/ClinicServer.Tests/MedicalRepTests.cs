using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.ClinicSection;
using HealthyPlusModel.MedicalStaffSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class MedicalRepTests(ApiFactory factory)
{
    private static readonly DateTime Day = DateTime.Today.AddDays(7);
    private HttpClient client;

    private async Task<JsonElement> Get(string url) => await (await client.GetAsync(url)).Json();
    private async Task<JsonElement> Post(string url, object body) => await (await client.PostAsJsonAsync(url, body)).Json();
    private async Task<int> Insert(string controller, object body) => (await Post($"/{controller}/insert", body)).GetProperty(char.ToLower(controller[0]) + controller[1..] + "Id").GetInt32();
    private Task<int> Rep(string phone, int? promotionalCompanyId = null) => Insert("MedicalRep", new { name = "Rep", phone, promotionalCompanyId });
    private async Task Accept(int doctorId, bool accepts) => (await client.PostAsync($"/DoctorRepVisitTime/ToggleDoctorAcceptsRepVisits?doctorId={doctorId}&accepts={accepts}", null)).EnsureSuccessStatusCode();

    private int Doctor(int clinicId = 1) => factory.Db(db =>
    {
        var doctor = new Doctor { ClinicId = clinicId, Name = "Dr" };
        db.Add(doctor);
        db.SaveChanges();
        return doctor.DoctorId;
    });

    private async Task<(int, int, int)> BookedDoctor(object settings)
    {
        client = await factory.SignIn();
        await Post("/MedicalRepVisitSettings/SaveSettings", settings);
        var doctorId = Doctor();
        await client.PostAsJsonAsync($"/DoctorRepVisitTime/SaveDoctorTimes/{doctorId}", new[] { new { dayOfWeek = Day.DayOfWeek, startTime = "09:00:00", endTime = "10:30:00" } });
        await Accept(doctorId, true);
        var repId = await Rep(Guid.NewGuid().ToString("N"));
        return (doctorId, repId, await Insert("MedicalRepBooking", new { clinicBranchId = 1, medicalRepId = repId, doctorId, date = Day.AddHours(9.5) }));
    }

    [Fact]
    public async Task Companies_CrudAndSearch()
    {
        client = await factory.SignIn();
        var name = "Pharma " + Guid.NewGuid();
        var id = await Insert("PromotionalCompany", new { name });
        (await client.PutAsJsonAsync("/PromotionalCompany/edit", new { promotionalCompanyId = id, name, phone = "555" })).EnsureSuccessStatusCode();
        Assert.Equal("555", (await Post("/PromotionalCompany/Search", new { term = name.ToUpper() })).GetProperty("data")[0].GetProperty("phone").GetString());
        (await client.DeleteAsync($"/PromotionalCompany/delete/{id}")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Reps_CrudSearchAndSearchByTerm()
    {
        client = await factory.SignIn();
        var companyId = await Insert("PromotionalCompany", new { name = "C" });
        var phone = Guid.NewGuid().ToString("N");
        var id = await Rep(phone, companyId);
        var otherId = await Rep("other");
        Assert.Equal(id, (await Post("/MedicalRep/Search", new { term = phone, promotionalCompanyId = companyId })).GetProperty("data")[0].GetProperty("medicalRepId").GetInt32());
        var byTerm = await Get($"/MedicalRep/SearchByTerm?term={phone}&includeIds={otherId}");
        Assert.Equal([id, otherId], byTerm.EnumerateArray().Select(r => r.GetProperty("medicalRepId").GetInt32()).Order());
        (await client.DeleteAsync($"/MedicalRep/delete/{id}")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Settings_SaveInsertsThenUpdatesTheClinicsRow()
    {
        client = await factory.SignIn();
        var first = await Post("/MedicalRepVisitSettings/SaveSettings", new { visitDurationMinutes = 20 });
        var second = await Post("/MedicalRepVisitSettings/SaveSettings", new { visitDurationMinutes = 25 });
        Assert.Equal(first.GetProperty("medicalRepVisitSettingsId").GetInt32(), second.GetProperty("medicalRepVisitSettingsId").GetInt32());
        Assert.Equal(25, (await Get("/MedicalRepVisitSettings/GetSettings")).GetProperty("visitDurationMinutes").GetInt32());
    }

    [Fact]
    public async Task DoctorTimes_SaveReplaceAndAcceptingDoctors()
    {
        client = await factory.SignIn();
        var doctorId = Doctor();
        var times = new[] { new { dayOfWeek = 1, startTime = "09:00:00", endTime = "11:00:00" }, new { dayOfWeek = 3, startTime = "13:00:00", endTime = "14:00:00" } };
        (await client.PostAsJsonAsync($"/DoctorRepVisitTime/SaveDoctorTimes/{doctorId}", times)).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync($"/DoctorRepVisitTime/SaveDoctorTimes/{doctorId}", times[1..])).EnsureSuccessStatusCode();
        Assert.Equal("13:00:00", Assert.Single((await Get($"/DoctorRepVisitTime/GetByDoctor/{doctorId}")).EnumerateArray()).GetProperty("startTime").GetString());

        await Accept(doctorId, true);
        var doctor = (await Get("/DoctorRepVisitTime/GetDoctorsForSettings")).EnumerateArray().Single(d => d.GetProperty("doctorId").GetInt32() == doctorId);
        Assert.True(doctor.GetProperty("acceptsRepVisits").GetBoolean());
        Assert.Single(doctor.GetProperty("times").EnumerateArray());
        await Accept(doctorId, false);
        Assert.DoesNotContain((await Get("/DoctorRepVisitTime/GetDoctorsAcceptingVisits")).EnumerateArray(), d => d.GetProperty("doctorId").GetInt32() == doctorId);
    }

    [Fact]
    public async Task Bookings_SearchSlotsStatusAndReservationNumber()
    {
        var (doctorId, repId, bookingId) = await BookedDoctor(new { visitDurationMinutes = 30 });
        var slots = await Get($"/MedicalRepBooking/GetAvailableTimeSlots?targetDate={Day:yyyy-MM-dd}&doctorId={doctorId}&clinicBranchId=1");
        Assert.Equal([Day.AddHours(9), Day.AddHours(10)], slots.EnumerateArray().Select(s => s.GetDateTime()));
        var search = new { doctorId, fromDate = Day, toDate = Day };
        Assert.Equal(1, (await Post("/MedicalRepBooking/Search", search)).GetProperty("total").GetInt32());
        Assert.Single((await Post("/MedicalRepBooking/ReservedTime", search)).EnumerateArray());
        Assert.Equal(2, (await Get($"/MedicalRepBooking/ChangeBookingStatus?bookingStatusId=2&bookingId={bookingId}")).GetProperty("bookingStatusId").GetInt32());
        Assert.True((await Get($"/MedicalRepBooking/ValidateRepCanVisitDoctor?medicalRepId={repId}&doctorId={doctorId}&date={Day:yyyy-MM-dd}")).GetProperty("result").GetProperty("canVisit").GetBoolean());

        var number = $"/MedicalRepBooking/GenerateReservationNumber?clinicRoomId=1&date={Day.AddDays(100):yyyy-MM-dd}";
        Assert.Equal(1, (await Get(number)).GetInt32());
        await Insert("MedicalRepBooking", new { clinicBranchId = 1, clinicRoomId = 1, medicalRepId = repId, doctorId, date = Day.AddDays(100), reservationNumber = 4 });
        Assert.Equal(5, (await Get(number)).GetInt32());
    }

    [Fact]
    public async Task ValidateRepCanVisitDoctor_RefusesWhenARuleFails()
    {
        var (doctorId, repId, _) = await BookedDoctor(new { visitDurationMinutes = 30, maxVisitsPerDay = 1, maxAdvanceBookingDays = 30 });
        var phone = (await Get($"/MedicalRep/getbyid/{repId}")).GetProperty("phone").GetString();
        async Task<bool> CanVisit(string rep, int doctor, int days) =>
            (await Get($"/MedicalRepBooking/ValidateRepCanVisitDoctor?{rep}&doctorId={doctor}&date={Day.AddDays(days):yyyy-MM-dd}")).GetProperty("result").GetProperty("canVisit").GetBoolean();
        Assert.True(await CanVisit("repPhone=" + phone, doctorId, 7));
        Assert.False(await CanVisit("repPhone=" + phone, doctorId, 0));
        Assert.False(await CanVisit("repPhone=" + phone, doctorId, 1));
        Assert.False(await CanVisit("repPhone=" + phone, doctorId, 35));
        Assert.False(await CanVisit("repPhone=nobody", doctorId, 7));
        Assert.False(await CanVisit("medicalRepId=" + repId, Doctor(), 7));
    }

    [Fact]
    public async Task Writes_RefuseForeignOrInUseRowsAndBadValues()
    {
        var (_, repId, _) = await BookedDoctor(new { visitDurationMinutes = 30 });
        var companyId = await Insert("PromotionalCompany", new { name = "In use" });
        await Rep("1", companyId);
        var refused = new[]
        {
            await client.DeleteAsync($"/PromotionalCompany/delete/{companyId}"),
            await client.DeleteAsync($"/MedicalRep/delete/{repId}"),
            await client.PostAsJsonAsync("/MedicalRepBooking/insert", new { clinicBranchId = 1, medicalRepId = repId, doctorId = Doctor(-1), date = Day }),
            await client.PostAsync($"/DoctorRepVisitTime/ToggleDoctorAcceptsRepVisits?doctorId={Doctor(-1)}&accepts=true", null),
            await client.PostAsJsonAsync("/MedicalRepVisitSettings/SaveSettings", new { visitDurationMinutes = 0 }),
        };
        Assert.All(refused, r => Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode));
    }
}
