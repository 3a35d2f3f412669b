/*
 * Maps cosmetic procedure records to and from their page model for the follow-up service base,
 * which is set up here with the Cosmetic operation type.
 */
using AutoMapper;
using ClinicModel.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;

namespace ClinicService.MedicalOperationSection.CosmeticSection;

public interface IMP_CosmeticProcedureService : IBaseMedicalFollowupService<MP_CosmeticProcedure, CosmeticProcedureFollowupViewModel, MP_CosmeticProcedurePageModel>
{
}

public class MP_CosmeticProcedureService(ClinicDbContext db, IMapper mapper)
    : BaseMedicalFollowupService<MP_CosmeticProcedure, MP_CosmeticProcedureFollowup, CosmeticProcedureFollowupViewModel, MP_CosmeticProcedurePageModel>(db, mapper, MedicalOperationTypeEnum.Cosmetic), IMP_CosmeticProcedureService
{
    protected override MP_CosmeticProcedurePageModel ToPage(MP_CosmeticProcedure entity) => new() { CosmeticProcedure = mapper.Map<MP_CosmeticProcedureViewModel>(entity) };

    /// <summary>
    /// A page without a CosmeticProcedure section maps an empty view model onto the entity instead
    /// of a null source.
    /// </summary>
    protected override void ToEntity(MP_CosmeticProcedurePageModel model, MP_CosmeticProcedure entity) => mapper.Map(model.CosmeticProcedure ?? new(), entity);

    /// <summary>
    /// Returns GetById's result unchanged.
    /// </summary>
    public Task<MP_CosmeticProcedurePageModel> View(int id, int clinicId, string clinicUserId) => GetById(id, clinicId, clinicUserId);
}
