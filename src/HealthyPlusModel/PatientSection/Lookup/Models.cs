namespace HealthyPlusModel.PatientSection.Lookup
{
    public class Company
    {
        public int CompanyId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class CompanyMoneyTransaction { }
    public class Occupation
    {
        public int OccupationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class PatientClassification
    {
        public int PatientClassificationId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class Surname
    {
        public int SurnameId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
}
