/*
 * Connects diet history to the shared followup service, with followup entries as its repeated
 * records. The empty interface and class add nothing to the base.
 */
using AutoMapper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using DoctorModel.MedicalOperationSection.DietSection;
using HealthyPlusModel.MedicalOperationSection.DietSection;
using HealthyPlusModel;

namespace DoctorService.MedicalOperationSection.DietSection;

public interface IMP_DietHistoryService : IBaseMedicalFollowupService<MP_DietHistory, MP_DietHistoryFollowupViewModel, MP_DietHistoryViewModel>
{
}

/// <summary>
/// The DietHistory operation type and the followup entity and view model are the only things this
/// class supplies.
/// </summary>
public class MP_DietHistoryService(ClinicDbContext db, IMapper mapper)
    : BaseMedicalFollowupService<MP_DietHistory, MP_DietHistoryFollowup, MP_DietHistoryFollowupViewModel, MP_DietHistoryViewModel>(db, mapper, MedicalOperationTypeEnum.DietHistory), IMP_DietHistoryService
{
}
