namespace ClinicService.StaffSection
{
    public interface IStaffService { }
    public class StaffService : IStaffService { }
}
