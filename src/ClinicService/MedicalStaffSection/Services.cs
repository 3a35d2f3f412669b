namespace ClinicService.MedicalStaffSection
{
    public interface IDoctorMoneyTransactionService { }
    public interface IDoctorOperationRatioService { }
    public interface IDoctorOperationTimeService { }
    public interface IDoctorService { }
    public interface IDoctorWorkingTimeService { }
    public interface INurseService { }
    public class DoctorMoneyTransactionService : IDoctorMoneyTransactionService { }
    public class DoctorOperationRatioService : IDoctorOperationRatioService { }
    public class DoctorOperationTimeService : IDoctorOperationTimeService { }
    public class DoctorService : IDoctorService { }
    public class DoctorWorkingTimeService : IDoctorWorkingTimeService { }
    public class NurseService : INurseService { }
}
