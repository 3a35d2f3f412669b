namespace ClinicModel.PatientSection
{
    public class ChangePatientLoginCreditional { }
    public class PatientFileSearchModel { }
    public class PatientFileViewModel { }
    public class PatientMoneyTransactionSearchModel { }
    public class PatientMoneyTransactionViewModel { }
    public class PatientNoteViewModel
    {
        public string CreatedName { get; set; }
        public string ModifiedName { get; set; }
    }
    public class PatientViewModel { }
    public class PatientVisaTypeViewModel
    {
        public int PatientVisaTypeId { get; set; }
        public string Name { get; set; }
    }
    public class ReceptionNoteViewModel
    {
        public string CreatedName { get; set; }
        public string ModifiedName { get; set; }
    }
    public class SetPatientLoginCreditional { }
}
