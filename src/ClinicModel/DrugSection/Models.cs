namespace ClinicModel.DrugSection
{
    public class DrugCategoryViewModel
    {
        public int DrugCategoryId { get; set; }
        public string Name { get; set; }
    }
    public class DrugCompanyViewModel
    {
        public int DrugCompanyId { get; set; }
        public string Name { get; set; }
    }
    public class DrugSearchModel { }
    public class DrugUnitViewModel { }
    public class DrugViewModel { }
    public class UnitViewModel
    {
        public int UnitId { get; set; }
        public string Name { get; set; }
    }
}
