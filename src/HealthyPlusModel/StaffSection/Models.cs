namespace HealthyPlusModel.StaffSection
{
    public class Staff { }
}
