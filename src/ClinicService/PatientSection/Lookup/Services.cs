using AutoMapper;
using ClinicModel.PatientSection.Lookup;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.Lookup;

namespace ClinicService.PatientSection.Lookup
{
    public interface ICompaniesStatisticsHelper { }
    public interface ICompanyMoneyTransactionService { }
    public interface ICompanyMoneyTransactionSyncHelper { }
    public interface ICompanyService { }
    public interface IOccupationService : IBaseBusinessService<Occupation, OccupationViewModel>
    {
    }
    public interface IPatientClassificationService : IBaseBusinessService<PatientClassification, PatientClassificationViewModel>
    {
    }
    public interface ISurnameService : IBaseBusinessService<Surname, SurnameViewModel>
    {
    }
    public class CompaniesStatisticsHelper : ICompaniesStatisticsHelper { }
    public class CompanyMoneyTransactionService : ICompanyMoneyTransactionService { }
    public class CompanyMoneyTransactionSyncHelper : ICompanyMoneyTransactionSyncHelper { }
    public class CompanyService : ICompanyService { }
    public class OccupationService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Occupation, OccupationViewModel>(db, mapper), IOccupationService
    {
    }
    public class PatientClassificationService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<PatientClassification, PatientClassificationViewModel>(db, mapper), IPatientClassificationService
    {
    }
    public class SurnameService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Surname, SurnameViewModel>(db, mapper), ISurnameService
    {
    }
}
