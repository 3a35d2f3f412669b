/*
 * Connects infertility follow-up to the shared followup service, with visits as its repeated
 * records. The interface and class add nothing, so the base does all the work.
 */
using AutoMapper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel;

namespace DoctorService.MedicalOperationSection.InfertilitySection;

public interface IMP_FollowUpInfertilityService : IBaseMedicalFollowupService<MP_FollowUpInfertility, MP_FollowUpInfertilityVisitViewModel, MP_FollowUpInfertilityPageModel>
{
}

/// <summary>
/// The FollowUpInfertility operation type, together with the visit entity and view model, is all
/// this class supplies.
/// </summary>
public class MP_FollowUpInfertilityService(ClinicDbContext db, IMapper mapper)
    : BaseMedicalFollowupService<MP_FollowUpInfertility, MP_FollowUpInfertilityVisit, MP_FollowUpInfertilityVisitViewModel, MP_FollowUpInfertilityPageModel>(db, mapper, MedicalOperationTypeEnum.FollowUpInfertility), IMP_FollowUpInfertilityService
{
}
