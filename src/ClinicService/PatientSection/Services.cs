/*
 * Exposes patient visa types through the generic business service and its interface, adding no
 * members, so every operation comes from the base class.
 */
using AutoMapper;
using ClinicModel.PatientSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection;

namespace ClinicService.PatientSection
{
    public interface IPatientVisaTypeService : IBaseBusinessService<PatientVisaType, PatientVisaTypeViewModel>
    {
    }
    public class PatientVisaTypeService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<PatientVisaType, PatientVisaTypeViewModel>(db, mapper), IPatientVisaTypeService
    {
    }
}
