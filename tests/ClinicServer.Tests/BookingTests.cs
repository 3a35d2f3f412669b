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
    private static readonly HttpClient Gateway = new() { BaseAddress = new Uri("http://127.0.0.1:5091") };
    private HttpClient client;

    private async Task<JsonElement> Get(string url) => await (await client.GetAsync(url)).Json();
    private async Task<JsonElement> Post(string url, object body) => await (await client.PostAsJsonAsync(url, body)).Json();
    private async Task<JsonElement> Sent(string to) => await (await Gateway.GetAsync($"/messages?to={to}")).Json();
    private static string Mobile() => Random.Shared.NextInt64(1_000_000_000, 9_999_999_999).ToString();

    private (int, int) PatientAndDoctor(string mobile, string doctorMobile = null) => factory.Db(db =>
    {
        var patient = new Patient { ClinicId = 1, FullName = "Booked patient", Mobile = mobile };
        var doctor = new Doctor { ClinicId = 1, Name = "Dr", Mobile = doctorMobile };
        db.AddRange(patient, doctor);
        db.SaveChanges();
        return (patient.PatientId, doctor.DoctorId);
    });

    private async Task<(JsonElement, int, int)> Book(DateTime date, string mobile, string doctorMobile = null, int reservationNumber = 0)
    {
        client = await factory.SignIn();
        var (patientId, doctorId) = PatientAndDoctor(mobile, doctorMobile);
        return (await Post("/Booking/insert", new { clinicRoomId = 1, patientId, doctorId, date, reservationNumber }), patientId, doctorId);
    }

    [Fact]
    public async Task Bookings_CrudSearchNumbersAndReservedTime()
    {
        var day = DateTime.Today.AddDays(300 + Random.Shared.Next(1000));
        var (booking, patientId, doctorId) = await Book(day.AddHours(10), Mobile());
        var id = booking.GetProperty("bookingId").GetInt32();
        var number = booking.GetProperty("reservationNumber").GetInt32();
        Assert.Equal(number + 1, (await Get($"/Booking/GenerateReservationNumber?clinicRoomId=1&date={day:yyyy-MM-dd}")).GetInt32());
        Assert.False((await Get($"/Booking/ValidateReservationNumber?clinicRoomId=1&date={day:yyyy-MM-dd}&reservationNumber={number}")).GetProperty("available").GetBoolean());
        Assert.True((await Get($"/Booking/ValidateReservationNumber?clinicRoomId=1&date={day:yyyy-MM-dd}&reservationNumber={number}&bookingId={id}")).GetProperty("available").GetBoolean());
        var taken = await client.PostAsJsonAsync("/Booking/insert", new { clinicRoomId = 1, patientId, doctorId, date = day.AddHours(11), reservationNumber = number });
        Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);
        (await client.PutAsJsonAsync("/Booking/edit", new { bookingId = id, clinicRoomId = 1, patientId, doctorId, date = day.AddHours(12), reservationNumber = number, bookingStatusId = 1 })).EnsureSuccessStatusCode();
        var filter = new { patientId, fromDate = day, toDate = day };
        Assert.Equal(1, (await Post("/Booking/Search", filter)).GetProperty("total").GetInt32());
        Assert.Equal(day.AddHours(12), (await Post("/Booking/ReservedTime", filter))[0].GetProperty("date").GetDateTime());
        (await client.DeleteAsync($"/Booking/delete/{id}")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Status_ReportsAndOperationRecordLink()
    {
        var day = DateTime.Today.AddDays(-400 - Random.Shared.Next(1000));
        var doctorMobile = Mobile();
        var (booking, patientId, doctorId) = await Book(day.AddHours(9), Mobile(), doctorMobile);
        var id = booking.GetProperty("bookingId").GetInt32();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/Booking/ChangeBookingStatus?bookingStatusId=99&bookingId={id}")).StatusCode);
        await Get($"/Booking/ChangeBookingStatus?bookingStatusId=3&bookingId={id}");
        await Get($"/Booking/ChangeBookingStatus?bookingStatusId=4&bookingId={id}");
        var filter = new { patientId };
        var durations = await Post("/Booking/statusdurationreport", filter);
        Assert.Equal(["Booked", "Arrived"], durations.GetProperty("data").EnumerateArray().Select(r => r.GetProperty("status").GetString()));
        Assert.Equal(2, durations.GetProperty("meta").GetArrayLength());
        Assert.Equal(1, (await Post("/Booking/donewithoutoperationreport", filter)).GetProperty("total").GetInt32());
        Assert.Equal(1, (await Post("/Booking/senddonewithoutoperationreportwhatsapp", filter)).GetProperty("sentCount").GetInt32());
        Assert.Contains("Booked patient", (await Sent(doctorMobile))[0].GetProperty("text").GetString());

        var recordId = factory.Db(db =>
        {
            var operation = new Operation { ClinicId = 1, Name = "Op" };
            db.Add(operation);
            db.SaveChanges();
            var record = new OperationRecord { ClinicId = 1, ClinicBranchId = 1, PatientId = patientId, OperationId = operation.OperationId, DoctorId = doctorId, Date = day.AddHours(10) };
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
        var day = DateTime.Today.AddDays(-2000 - Random.Shared.Next(1000));
        var mobile = Mobile();
        var id = (await Book(day.AddHours(9), mobile)).Item1.GetProperty("bookingId").GetInt32();
        await Get($"/Booking/SendBookingConfirmMessage/{id}");
        var link = new Uri((await Sent(mobile))[0].GetProperty("text").GetString().Split(' ')[^1]);
        var anonymous = factory.CreateClient();
        (await anonymous.GetAsync(link.PathAndQuery)).EnsureSuccessStatusCode();
        Assert.Equal(2, (await Get($"/Booking/getbyid/{id}")).GetProperty("bookingStatusId").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await anonymous.GetAsync($"/Booking/Confirm/{Guid.NewGuid()}")).StatusCode);

        var noMobile = (await Book(day.AddHours(10), null)).Item1.GetProperty("bookingId").GetInt32();
        var refused = await client.GetAsync($"/Booking/SendBookingConfirmMessage/{noMobile}");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("no mobile", await refused.Content.ReadAsStringAsync());
        var list = await Get($"/Booking/SendBookingConfirmMessageList/{day:yyyy-MM-dd}");
        Assert.Equal((1, false), (list.GetProperty("sentCount").GetInt32(), list.GetProperty("success").GetBoolean()));
        Assert.Equal(2, (await Sent(mobile)).GetArrayLength());
    }
}
