namespace ClinicServer.Tests;

[Collection("api")]
public class BookingTests(ApiFactory fixture) : ApiTest(fixture)
{
    const string BookingRoute = "/Booking/";
    /// <summary>
    /// Next(9999) returns 0 to 9998, so each test instance books a different random day most of the
    /// time, which makes it unlikely that two tests share a room and date.
    /// </summary>
    readonly DateTime day = DateTime.Today.AddDays(-Random.Shared.Next(9999));
    /// <summary>
    /// Book sets these and later requests in the same test read them; a second Book call overwrites
    /// both.
    /// </summary>
    int patientId, doctorId;

    /// <summary>
    /// A plain HttpClient is used rather than the test host's client, since the address is a real
    /// port; the answer is a JSON array of messages to that number.
    /// </summary>
    static Task<JsonElement> Sent(string to) => new HttpClient().Get($"http://127.0.0.1:5091/messages?to={to}");

    async Task<int> Book(string mobile, string doctorMobile = null, int hour = 9)
    {
        patientId = factory.Add(new Patient { ClinicId = 1, FullName = "Pat", Mobile = mobile }).PatientId;
        doctorId = factory.Add(new Doctor { ClinicId = 1, Mobile = doctorMobile }).DoctorId;
        // The booking time is day plus hour hours, 09:00 by default.
        return (await client.Post(BookingRoute + "insert", new { clinicRoomId = 1, patientId, doctorId, date = day.AddHours(hour) })).Int("bookingId");
    }

    [Fact]
    public async Task Bookings_CrudSearchNumbersAndReservedTime()
    {
        var id = await Book("1");
        var number = (await client.Get($"{BookingRoute}getbyid/{id}")).Int("reservationNumber");
        var query = $"clinicRoomId=1&date={day:yyyy-MM-dd}&reservationNumber={number}";
        // With only this booking on the day, the next number generated after it is expected to be
        // one higher.
        Assert.Equal(number + 1, (await client.Get($"{BookingRoute}GenerateReservationNumber?{query}")).GetInt32());
        // The booking's own number is reported taken without bookingId and free when bookingId
        // excludes this booking from the check.
        Assert.Equal("False True", $"{(await client.Get($"{BookingRoute}ValidateReservationNumber?{query}")).Str("available")} " +
            $"{(await client.Get($"{BookingRoute}ValidateReservationNumber?{query}&bookingId={id}")).Str("available")}");
        // Same number at 12:00: inserting it as a new booking answers 400, while editing the
        // booking that already owns it answers 200.
        var body = new { bookingId = id, clinicRoomId = 1, patientId, doctorId, date = day.AddHours(12), reservationNumber = number, bookingStatusId = 1 };
        Assert.Equal("400 200", $"{await client.PostAsJsonAsync(BookingRoute + "insert", body).Code()} " +
            $"{await client.PutAsJsonAsync(BookingRoute + "edit", body).Code()}");
        Assert.Equal(1, (await client.Post(BookingRoute + "Search", new { patientId })).Int("total"));
        // fromDate and toDate are both midnight of the day, yet the 12:00 booking is returned, so
        // toDate covers the whole day.
        Assert.Equal(day.AddHours(12), (await client.Post(BookingRoute + "ReservedTime", new { patientId, fromDate = day, toDate = day }))[0]
            .GetProperty("date").GetDateTime());
        Assert.Equal(200, await client.DeleteAsync($"{BookingRoute}delete/{id}").Code());
    }

    [Fact]
    public async Task Status_ReportsAndOperationRecordLink()
    {
        var doctorMobile = Guid.NewGuid().ToString("N");
        var id = await Book("1", doctorMobile);
        await client.Get($"{BookingRoute}ChangeBookingStatus?bookingStatusId=3&bookingId={id}");
        await client.Get($"{BookingRoute}ChangeBookingStatus?bookingStatusId=4&bookingId={id}");
        var filter = new { patientId };
        var durations = await client.Post(BookingRoute + "statusdurationreport", filter);
        // The two status changes give two duration rows, named Booked and Arrived, and a meta
        // array of two entries.
        Assert.Equal("Booked, Arrived 2", $"{string.Join(", ", durations.GetProperty("data").EnumerateArray().Select(r => r.Str("status")))} {durations.GetProperty("meta").GetArrayLength()}");
        // The booking now counts as done without an operation record, so one message goes to the
        // doctor's unique mobile and carries the patient's name.
        Assert.Equal(1, (await client.Post(BookingRoute + "senddonewithoutoperationreportwhatsapp", filter)).Int("sentCount"));
        Assert.Contains("Pat", (await Sent(doctorMobile))[0].Str("text"));
        // A record for the same patient at 10:00 on that day, saved directly with a new Operation,
        // is the one AutoSetOperationRecordId is expected to pick.
        var recordId = factory.Add(new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = patientId, Operation = new() { ClinicId = 1 }, Date = day.AddHours(10) }).OperationRecordId;
        Assert.Equal(recordId, (await client.Get($"{BookingRoute}AutoSetOperationRecordId/{id}")).Int("operationRecordId"));
        // While linked, the booking drops out of the done-without-operation report, and removing
        // the link brings it back.
        Assert.Equal(0, (await client.Post(BookingRoute + "donewithoutoperationreport", filter)).Int("total"));
        await client.Get($"{BookingRoute}RemoveLinkWithOperationRecord/{id}");
        Assert.Equal(1, (await client.Post(BookingRoute + "donewithoutoperationreport", filter)).Int("total"));
    }

    [Fact]
    public async Task Messages_ConfirmLinkListAndFailures()
    {
        // A unique mobile makes Sent return only this test's messages.
        var mobile = Guid.NewGuid().ToString("N");
        var id = await Book(mobile);
        await client.Get($"{BookingRoute}SendBookingConfirmMessage/{id}");
        // The message's last space-separated word is taken as the confirmation link, and only its
        // path and query are sent to the test host.
        var link = new Uri((await Sent(mobile))[0].Str("text").Split(' ')[^1]);
        var anonymous = factory.CreateClient();
        // The link works twice without signing in, and the booking's status then reads 2.
        Assert.Equal("200 200", $"{await anonymous.GetAsync(link.PathAndQuery).Code()} {await anonymous.GetAsync(link.PathAndQuery).Code()}");
        Assert.Equal(2, (await client.Get($"{BookingRoute}getbyid/{id}")).Int("bookingStatusId"));
        Assert.Equal(400, await anonymous.GetAsync($"{BookingRoute}Confirm/{Guid.NewGuid()}").Code());
        // A patient saved with a null mobile makes the send fail with a message containing "no
        // mobile".
        Assert.Contains("no mobile", await client.GetAsync($"{BookingRoute}SendBookingConfirmMessage/{await Book(null, null, 10)}").Text());
        // The day's bulk send reports 0 sent and success False, and the next check confirms the
        // first mobile still has just one message.
        Assert.Equal("0 False", (await client.Get($"{BookingRoute}SendBookingConfirmMessageList/{day:yyyy-MM-dd}")).Str("sentCount", "success"));
        Assert.Equal(1, (await Sent(mobile)).GetArrayLength());
        await client.Get($"{BookingRoute}ChangeBookingStatus?bookingStatusId=5&bookingId={id}");
        // After status 5 the same link answers 400.
        Assert.Equal(400, await anonymous.GetAsync(link.PathAndQuery).Code());
    }
}
