using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HealthyPlusModel.MedicalStaffSection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using HealthyPlusModel.PatientSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class BookingTests(ApiFactory factory)
{
    private readonly DateTime day = DateTime.Today.AddDays(-Random.Shared.Next(9999));
    private HttpClient client;
    private int patientId, doctorId;

    private async Task<JsonElement> Get(string url) => await (await client.GetAsync(url)).Json();
    private async Task<JsonElement> Post(string url, object body) => await (await client.PostAsJsonAsync(url, body)).Json();
    private static async Task<JsonElement> Sent(string to) => await (await new HttpClient().GetAsync($"http://127.0.0.1:5091/messages?to={to}")).Json();

    private async Task<int> Book(string mobile, string doctorMobile = null, int hour = 9)
    {
        client = await factory.SignIn();
        (patientId, doctorId) = factory.Db(db =>
        {
            var patient = new Patient { ClinicId = 1, FullName = "Pat", Mobile = mobile };
            var doctor = new Doctor { ClinicId = 1, Name = "Dr", Mobile = doctorMobile };
            db.AddRange(patient, doctor);
            db.SaveChanges();
            return (patient.PatientId, doctor.DoctorId);
        });
        return (await Post("/Booking/insert", new { clinicRoomId = 1, patientId, doctorId, date = day.AddHours(hour) })).GetProperty("bookingId").GetInt32();
    }

    [Fact]
    public async Task Bookings_CrudSearchNumbersAndReservedTime()
    {
        var id = await Book("1");
        var number = (await Get($"/Booking/getbyid/{id}")).GetProperty("reservationNumber").GetInt32();
        var query = $"clinicRoomId=1&date={day:yyyy-MM-dd}&reservationNumber={number}";
        Assert.Equal(number + 1, (await Get($"/Booking/GenerateReservationNumber?{query}")).GetInt32());
        Assert.False((await Get($"/Booking/ValidateReservationNumber?{query}")).GetProperty("available").GetBoolean());
        Assert.True((await Get($"/Booking/ValidateReservationNumber?{query}&bookingId={id}")).GetProperty("available").GetBoolean());
        var body = new { bookingId = id, clinicRoomId = 1, patientId, doctorId, date = day.AddHours(12), reservationNumber = number, bookingStatusId = 1 };
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/Booking/insert", body)).StatusCode);
        (await client.PutAsJsonAsync("/Booking/edit", body)).EnsureSuccessStatusCode();
        Assert.Equal(1, (await Post("/Booking/Search", new { patientId })).GetProperty("total").GetInt32());
        Assert.Equal(day.AddHours(12), (await Post("/Booking/ReservedTime", new { patientId, fromDate = day, toDate = day }))[0].GetProperty("date").GetDateTime());
        (await client.DeleteAsync($"/Booking/delete/{id}")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Status_ReportsAndOperationRecordLink()
    {
        var doctorMobile = Guid.NewGuid().ToString("N");
        var id = await Book("1", doctorMobile);
        await Get($"/Booking/ChangeBookingStatus?bookingStatusId=3&bookingId={id}");
        await Get($"/Booking/ChangeBookingStatus?bookingStatusId=4&bookingId={id}");
        var filter = new { patientId };
        var durations = await Post("/Booking/statusdurationreport", filter);
        Assert.Equal(["Booked", "Arrived"], durations.GetProperty("data").EnumerateArray().Select(r => r.GetProperty("status").GetString()));
        Assert.Equal(2, durations.GetProperty("meta").GetArrayLength());
        Assert.Equal(1, (await Post("/Booking/senddonewithoutoperationreportwhatsapp", filter)).GetProperty("sentCount").GetInt32());
        Assert.Contains("Pat", (await Sent(doctorMobile))[0].GetProperty("text").GetString());

        var recordId = factory.Db(db =>
        {
            var record = new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = patientId, Operation = new Operation { ClinicId = 1 }, Date = day.AddHours(10) };
            db.Add(record);
            db.SaveChanges();
            return record.OperationRecordId;
        });
        Assert.Equal(recordId, (await Get($"/Booking/AutoSetOperationRecordId/{id}")).GetProperty("operationRecordId").GetInt32());
        Assert.Equal(0, (await Post("/Booking/donewithoutoperationreport", filter)).GetProperty("total").GetInt32());
        await Get($"/Booking/RemoveLinkWithOperationRecord/{id}");
        Assert.Equal(1, (await Post("/Booking/donewithoutoperationreport", filter)).GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task Messages_ConfirmLinkListAndFailures()
    {
        var mobile = Guid.NewGuid().ToString("N");
        var id = await Book(mobile);
        await Get($"/Booking/SendBookingConfirmMessage/{id}");
        var link = new Uri((await Sent(mobile))[0].GetProperty("text").GetString().Split(' ')[^1]);
        var anonymous = factory.CreateClient();
        (await anonymous.GetAsync(link.PathAndQuery)).EnsureSuccessStatusCode();
        Assert.Equal(2, (await Get($"/Booking/getbyid/{id}")).GetProperty("bookingStatusId").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await anonymous.GetAsync($"/Booking/Confirm/{Guid.NewGuid()}")).StatusCode);

        var refused = await client.GetAsync($"/Booking/SendBookingConfirmMessage/{await Book(null, null, 10)}");
        Assert.Contains("no mobile", await refused.Content.ReadAsStringAsync());
        var list = await Get($"/Booking/SendBookingConfirmMessageList/{day:yyyy-MM-dd}");
        Assert.Equal((1, false), (list.GetProperty("sentCount").GetInt32(), list.GetProperty("success").GetBoolean()));
        Assert.Equal(2, (await Sent(mobile)).GetArrayLength());
    }
}
