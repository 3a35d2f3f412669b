namespace ClinicModel.PatientSection.Lookup
{
    public class CompanyMoneyTransactionViewModel { }
    public class CompanyMoneyTransactionsSearchModel { }
    public class CompanySummarySearchModel { }
    public class CompanyViewModel { }
    public class OccupationViewModel
    {
        public int OccupationId { get; set; }
        public string Name { get; set; }
    }
    public class PatientClassificationViewModel
    {
        public int PatientClassificationId { get; set; }
        public string Name { get; set; }
    }
    public class SurnameViewModel
    {
        public int SurnameId { get; set; }
        public string Name { get; set; }
    }
}
