/*
 * Occupations, patient classifications and surnames get the base CRUD service unchanged, each
 * class binding its own entity and view model types. The company money transaction sync helper
 * pair declares no members.
 */
using AutoMapper;
using ClinicModel.PatientSection.Lookup;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.Lookup;

namespace ClinicService.PatientSection.Lookup
{
    public interface ICompanyMoneyTransactionSyncHelper { }
    public interface IOccupationService : IBaseBusinessService<Occupation, OccupationViewModel>
    {
    }
    public interface IPatientClassificationService : IBaseBusinessService<PatientClassification, PatientClassificationViewModel>
    {
    }
    public interface ISurnameService : IBaseBusinessService<Surname, SurnameViewModel>
    {
    }
    public class CompanyMoneyTransactionSyncHelper : ICompanyMoneyTransactionSyncHelper { }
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
