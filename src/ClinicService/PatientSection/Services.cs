using AutoMapper;
using ClinicModel.PatientSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection;

namespace ClinicService.PatientSection
{
    public interface IPatientFileService { }
    public interface IPatientMoneyTransactionService { }
    public interface IPatientNoteService { }
    public interface IPatientService { }
    public interface IPatientVisaTypeService : IBaseBusinessService<PatientVisaType, PatientVisaTypeViewModel>
    {
    }
    public interface IReceptionNoteService { }
    public class PatientFileService : IPatientFileService { }
    public class PatientMoneyTransactionService : IPatientMoneyTransactionService { }
    public class PatientNoteService : IPatientNoteService { }
    public class PatientService : IPatientService { }
    public class PatientVisaTypeService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<PatientVisaType, PatientVisaTypeViewModel>(db, mapper), IPatientVisaTypeService
    {
    }
    public class ReceptionNoteService : IReceptionNoteService { }
}
