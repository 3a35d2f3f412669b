namespace ClinicModel.MedicalStaffSection
{
    public class ChangeDoctorLoginCreditional { }
    public class DoctorMoneyTransactionSearchModel { }
    public class DoctorMoneyTransactionViewModel { }
    public class DoctorOperationRatioSearchModel { }
    public class DoctorOperationRatioViewModel
    {
        public string OPName { get; set; }
        public string OPCategoryName { get; set; }
    }
    public class DoctorOperationTimeSearchModel { }
    public class DoctorOperationTimeViewModel { }
    public class DoctorSearchModel { }
    public class DoctorViewModel { }
    public class DoctorWorkingTimeExceptionViewModel { }
    public class DoctorWorkingTimeSearchModel { }
    public class DoctorWorkingTimeViewModel { }
    public class NurseSearchModel { }
    public class NurseViewModel { }
    public class SV_DoctorMoneyTransactionViewModel { }
    public class SetDoctorLoginCreditional { }
}
