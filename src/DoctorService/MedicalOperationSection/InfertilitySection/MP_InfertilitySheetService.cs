/*
 * Connects the infertility sheet to the shared followup service, with folliculometry entries as
 * its repeated records. The interface and class add nothing to the base.
 */
using AutoMapper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel.MedicalOperationSection.InfertilitySection;
using HealthyPlusModel;

namespace DoctorService.MedicalOperationSection.InfertilitySection;

public interface IMP_InfertilitySheetService : IBaseMedicalFollowupService<MP_InfertilitySheet, MP_InfertilitySheetFolliculometryViewModel, MP_InfertilitySheetPageModel>
{
}

/// <summary>
/// The InfertilitySheet operation type, together with the folliculometry entity and view model, is
/// all this class supplies.
/// </summary>
public class MP_InfertilitySheetService(ClinicDbContext db, IMapper mapper)
    : BaseMedicalFollowupService<MP_InfertilitySheet, MP_InfertilitySheetFolliculometry, MP_InfertilitySheetFolliculometryViewModel, MP_InfertilitySheetPageModel>(db, mapper, MedicalOperationTypeEnum.InfertilitySheet), IMP_InfertilitySheetService
{
}
