/*
 * Connects antenatal care to the shared followup service. Neither the interface nor the class adds
 * members, so all behaviour comes from BaseMedicalFollowupService.
 */
using AutoMapper;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel.MedicalOperationSection.AntenatalSection;
using HealthyPlusModel;

namespace DoctorService.MedicalOperationSection.AntenatalSection;

public interface IMP_AntenatalCareService : IBaseMedicalFollowupService<MP_AntenatalCare, MP_AntenatalCareVisitViewModel, MP_AntenatalCarePageModel>
{
}

/// <summary>
/// The type arguments give the care entity, its visit entity, the visit view model and the page
/// model; AntenatalCare picks the operation type.
/// </summary>
public class MP_AntenatalCareService(ClinicDbContext db, IMapper mapper)
    : BaseMedicalFollowupService<MP_AntenatalCare, MP_AntenatalCareVisit, MP_AntenatalCareVisitViewModel, MP_AntenatalCarePageModel>(db, mapper, MedicalOperationTypeEnum.AntenatalCare), IMP_AntenatalCareService
{
}
