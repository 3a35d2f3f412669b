/*
 * Drives the medical-rep endpoints over HTTP: promotional companies, reps, visit settings, doctor
 * visit windows and rep bookings. Helpers create rows either through the API (Insert, Rep, Times,
 * Accept) or directly through the factory (Doctor). BookedDoctor sets up the shared scenario of a
 * doctor with one booked visit, and most tests start from it. Each test uses fresh ids or
 * Guid-based phones, so it does not depend on rows left by other tests in the shared collection.
 */
namespace ClinicServer.Tests;

[Collection("api")]
public class MedicalRepTests(ApiFactory fixture) : ApiTest(fixture)
{
    /// <summary>
    /// Static, so every test in the class books against the same day, exactly one week after
    /// today's midnight. Visit windows are saved for this day's weekday.
    /// </summary>
    static readonly DateTime Day = DateTime.Today.AddDays(7);

    /// <summary>
    /// Builds the id field from the controller name by lowercasing its first letter and appending
    /// "Id", e.g. "MedicalRepBooking" becomes "medicalRepBookingId".
    /// </summary>
    async Task<int> Insert(string controller, object body) => (await client.Post($"/{controller}/insert", body)).Int(char.ToLower(controller[0]) + controller[1..] + "Id");
    Task<int> Rep(string phone, int? promotionalCompanyId = null) => Insert("MedicalRep", new { name = "Rep", phone, promotionalCompanyId });
    /// <summary>
    /// Returns only the status code, so the Writes test can collect a refused call as 400 instead
    /// of failing.
    /// </summary>
    Task<int> Accept(int doctorId, bool accepts = true) => client.PostAsync($"/DoctorRepVisitTime/ToggleDoctorAcceptsRepVisits?doctorId={doctorId}&accepts={accepts}", null).Code();
    /// <summary>
    /// Replaces the doctor's windows with a single one, from 09:00 to the given end, on the given
    /// weekday (0 = Sunday as in DayOfWeek).
    /// </summary>
    Task<int> Times(int doctorId, int day, string end) => client.PostAsJsonAsync($"/DoctorRepVisitTime/SaveDoctorTimes/{doctorId}", new[] { new { dayOfWeek = day, startTime = "09:00:00", endTime = end } }).Code();
    /// <summary>
    /// Bypasses the API. A clinicId other than 1 (the Writes test passes -1) gives a doctor outside
    /// the signed-in clinic.
    /// </summary>
    int Doctor(int clinicId = 1) => factory.Add(new Doctor { ClinicId = clinicId }).DoctorId;

    /// <summary>
    /// Settings are saved first so the booking and the slot checks use them. The doctor then gets a
    /// 09:00–10:30 window on Day's weekday and accepts visits, and a rep with a unique phone is
    /// booked at 09:30. Returns (doctorId, repId, bookingId).
    /// </summary>
    async Task<(int, int, int)> BookedDoctor(object settings)
    {
        await client.Post("/MedicalRepVisitSettings/SaveSettings", settings);
        var doctorId = Doctor();
        await Times(doctorId, (int)Day.DayOfWeek, "10:30:00");
        await Accept(doctorId);
        var repId = await Rep(Guid.NewGuid().ToString("N"));
        return (doctorId, repId, await Insert("MedicalRepBooking", new { clinicBranchId = 1, medicalRepId = repId, doctorId, date = Day.AddHours(9.5) }));
    }

    [Fact]
    public async Task CompaniesAndReps_CrudSearchAndSearchByTerm()
    {
        var name = "Pharma " + Guid.NewGuid();
        var companyId = await Insert("PromotionalCompany", new { name });
        await client.Put("/PromotionalCompany/edit", new { promotionalCompanyId = companyId, name, phone = "555" });
        // The term is upper-cased, so the match is expected to ignore case.
        Assert.Equal("555", (await client.Post("/PromotionalCompany/Search", new { term = name.ToUpper() })).Row().Str("phone"));
        var phone = Guid.NewGuid().ToString("N");
        var (id, otherId) = (await Rep(phone, companyId), await Rep("other"));
        Assert.Equal(id, (await client.Post("/MedicalRep/Search", new { term = phone, promotionalCompanyId = companyId })).Row().Int("medicalRepId"));
        // The phone matches only the first rep. The second rep is returned only because includeIds
        // names it, and ordering both lists makes the comparison independent of result order.
        Assert.Equal([id, otherId], (await client.Get($"/MedicalRep/SearchByTerm?term={phone}&includeIds={otherId}")).Ints("medicalRepId").Order());
        Assert.Equal(200, await client.DeleteAsync($"/MedicalRep/delete/{otherId}").Code());
    }

    [Fact]
    public async Task Settings_SaveInsertsThenUpdatesTheClinicsRow()
    {
        var first = (await client.Post("/MedicalRepVisitSettings/SaveSettings", new { visitDurationMinutes = 20 })).Int("medicalRepVisitSettingsId");
        // The second save must return the same id, so saving updates the clinic's one settings row
        // instead of adding another.
        Assert.Equal(first, (await client.Post("/MedicalRepVisitSettings/SaveSettings", new { visitDurationMinutes = 25 })).Int("medicalRepVisitSettingsId"));
        Assert.Equal(25, (await client.Get("/MedicalRepVisitSettings/GetSettings")).Int("visitDurationMinutes"));
    }

    [Fact]
    public async Task DoctorTimes_SaveReplaceAndAcceptingDoctors()
    {
        var doctorId = Doctor();
        await Times(doctorId, 1, "11:00:00");
        await Times(doctorId, 3, "14:00:00");
        // Single proves the second save replaced the Monday window instead of adding a Wednesday
        // one next to it.
        Assert.Equal("14:00:00", (await client.Get($"/DoctorRepVisitTime/GetByDoctor/{doctorId}")).EnumerateArray().Single().Str("endTime"));
        await Accept(doctorId);
        var doctor = (await client.Get("/DoctorRepVisitTime/GetDoctorsForSettings")).EnumerateArray().Single(d => d.Int("doctorId") == doctorId);
        // One string checks both facts: the doctor accepts visits and has exactly one window.
        Assert.Equal("True 1", $"{doctor.Str("acceptsRepVisits")} {doctor.GetProperty("times").GetArrayLength()}");
        await Accept(doctorId, false);
        Assert.DoesNotContain(doctorId, (await client.Get("/DoctorRepVisitTime/GetDoctorsAcceptingVisits")).Ints("doctorId"));
    }

    [Fact]
    public async Task Bookings_SearchSlotsStatusAndReservationNumber()
    {
        var (doctorId, repId, bookingId) = await BookedDoctor(new { visitDurationMinutes = 30 });
        var slots = await client.Get($"/MedicalRepBooking/GetAvailableTimeSlots?targetDate={Day:yyyy-MM-dd}&doctorId={doctorId}&clinicBranchId=1");
        // The 09:00–10:30 window with 30-minute visits gives 09:00, 09:30 and 10:00. The 09:30
        // booking removes the middle slot.
        Assert.Equal([Day.AddHours(9), Day.AddHours(10)], slots.EnumerateArray().Select(s => s.GetDateTime()));
        var search = new { doctorId, fromDate = Day, toDate = Day };
        Assert.Equal(1, (await client.Post("/MedicalRepBooking/Search", search)).Int("total"));
        Assert.Equal(1, (await client.Post("/MedicalRepBooking/ReservedTime", search)).GetArrayLength());
        Assert.Equal(2, (await client.Get($"/MedicalRepBooking/ChangeBookingStatus?bookingStatusId=2&bookingId={bookingId}")).Int("bookingStatusId"));
        // The booking is 100 days out in room 1, away from any other booking, so reservation
        // number 4 is the only one on that date and the next number is expected to be 5.
        await Insert("MedicalRepBooking", new { clinicBranchId = 1, clinicRoomId = 1, medicalRepId = repId, doctorId, date = Day.AddDays(100), reservationNumber = 4 });
        Assert.Equal(5, (await client.Get($"/MedicalRepBooking/GenerateReservationNumber?clinicRoomId=1&date={Day.AddDays(100):yyyy-MM-dd}")).GetInt32());
    }

    [Fact]
    public async Task ValidateRepCanVisitDoctor_RefusesWhenARuleFails()
    {
        // At most one visit per day and 30 days of advance booking. The existing booking already
        // fills Day.
        var (doctorId, repId, _) = await BookedDoctor(new { visitDurationMinutes = 30, maxVisitsPerDay = 1, maxAdvanceBookingDays = 30 });
        var phone = "repPhone=" + (await client.Get($"/MedicalRep/getbyid/{repId}")).Str("phone");
        // days is an offset from Day, not from today, so 7 means two weeks after today.
        async Task<string> CanVisit(string rep, int doctor, int days) =>
            (await client.Get($"/MedicalRepBooking/ValidateRepCanVisitDoctor?{rep}&doctorId={doctor}&date={Day.AddDays(days):yyyy-MM-dd}")).GetProperty("result").Str("canVisit");
        // Expected in order: allowed on the same weekday a week after Day. Refused on Day, which
        // is full at one visit. Refused on Day+1, whose weekday has no window. Refused on Day+35,
        // 42 days ahead and past the 30-day limit. Refused for an unknown phone. Refused for a
        // fresh doctor with no windows who does not accept visits.
        Assert.Equal("True False False False False False", $"{await CanVisit("medicalRepId=" + repId, doctorId, 7)} {await CanVisit(phone, doctorId, 0)} " +
            $"{await CanVisit(phone, doctorId, 1)} {await CanVisit(phone, doctorId, 35)} {await CanVisit("repPhone=nobody", doctorId, 7)} {await CanVisit(phone, Doctor(), 7)}");
    }

    [Fact]
    public async Task Writes_RefuseForeignOrInUseRowsAndBadValues()
    {
        var (_, repId, _) = await BookedDoctor(new { visitDurationMinutes = 30 });
        var companyId = await Insert("PromotionalCompany", new { name = "In use" });
        await Rep("1", companyId);
        // Each call must be refused: a company that still has a rep, a rep that still has a
        // booking, a booking and an accept call for a doctor outside the clinic, and a zero visit
        // duration.
        int[] refused = [await client.DeleteAsync($"/PromotionalCompany/delete/{companyId}").Code(), await client.DeleteAsync($"/MedicalRep/delete/{repId}").Code(),
            await client.PostAsJsonAsync("/MedicalRepBooking/insert", new { clinicBranchId = 1, medicalRepId = repId, doctorId = Doctor(-1), date = Day }).Code(),
            await Accept(Doctor(-1)), await client.PostAsJsonAsync("/MedicalRepVisitSettings/SaveSettings", new { visitDurationMinutes = 0 }).Code()];
        Assert.All(refused, r => Assert.Equal(400, r));
    }
}
