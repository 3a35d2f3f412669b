/*
 * Gives the infertility follow-up transfer type lookup the plain create, read, update and delete
 * behaviour of BaseBusinessService for its entity and view model. There are no overrides.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection.Lookup;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection.Lookup;

namespace DoctorService.MedicalOperationSection.InfertilitySection.Lookup;

public interface IMP_FollowUpInfertilityTransferTypeService : IBaseBusinessService<MP_FollowUpInfertilityTransferType, MP_FollowUpInfertilityTransferTypeViewModel>
{
}

public class MP_FollowUpInfertilityTransferTypeService(ClinicDbContext db, IMapper mapper)
    : BaseBusinessService<MP_FollowUpInfertilityTransferType, MP_FollowUpInfertilityTransferTypeViewModel>(db, mapper), IMP_FollowUpInfertilityTransferTypeService
{
}
