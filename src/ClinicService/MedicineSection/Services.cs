namespace ClinicService.MedicineSection
{
    public interface IMedicineDoseService { }
    public interface IMedicineService { }
    public class MedicineDoseService : IMedicineDoseService { }
    public class MedicineService : IMedicineService { }
}
