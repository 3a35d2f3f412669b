namespace HealthyPlusModel.DrugSection
{
    public class Drug { }
    public class DrugCategory
    {
        public int DrugCategoryId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class DrugCompany
    {
        public int DrugCompanyId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class DrugUnit { }
    public class Unit
    {
        public int UnitId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
