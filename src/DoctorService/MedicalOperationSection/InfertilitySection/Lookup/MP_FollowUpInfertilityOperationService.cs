/*
 * Gives the infertility follow-up operation lookup the plain create, read, update and delete
 * behaviour of BaseBusinessService for its entity and view model. There are no overrides.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;

namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup;

public interface IMP_FollowUpInfertilityOperationService : IBaseBusinessService<MP_FollowUpInfertilityOperation, MP_FollowUpInfertilityOperationViewModel>
{
}

public class MP_FollowUpInfertilityOperationService(ClinicDbContext db, IMapper mapper)
    : BaseBusinessService<MP_FollowUpInfertilityOperation, MP_FollowUpInfertilityOperationViewModel>(db, mapper), IMP_FollowUpInfertilityOperationService
{
}
