/*
 * Gives the infertility follow-up technique lookup the plain create, read, update and delete
 * behaviour of BaseBusinessService for its entity and view model. There are no overrides.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;

namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup;

public interface IMP_FollowUpInfertilityTechniqueService : IBaseBusinessService<MP_FollowUpInfertilityTechnique, MP_FollowUpInfertilityTechniqueViewModel>
{
}

public class MP_FollowUpInfertilityTechniqueService(ClinicDbContext db, IMapper mapper)
    : BaseBusinessService<MP_FollowUpInfertilityTechnique, MP_FollowUpInfertilityTechniqueViewModel>(db, mapper), IMP_FollowUpInfertilityTechniqueService
{
}
