/*
 * Maps laser records to and from their page model on the medical page service base, which is set
 * up with the Laser operation type, and adds a listing for one patient.
 */
using AutoMapper;
using ClinicModel.MedicalOperationSection.CosmeticSection;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Interface;
using HealthyPlusCore.Models.MedicalOperationSection.CosmeticSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection.CosmeticSection;

namespace ClinicService.MedicalOperationSection.CosmeticSection;

public interface IMP_LaserService : IBaseMedicalFollowupService<MP_Laser, MP_LaserViewModel, MP_LaserPageModel>
{
    Task<MP_LaserPageModel> View(int id, int clinicId, string clinicUserId);
    Task<List<MP_LaserPageModel>> GetByPatientId(int patientId, int clinicId, string clinicUserId);
}

public class MP_LaserService(ClinicDbContext db, IMapper mapper)
    : BaseMedicalPageService<MP_Laser, MP_LaserViewModel, MP_LaserPageModel>(db, mapper, MedicalOperationTypeEnum.Laser), IMP_LaserService
{
    protected override MP_LaserPageModel ToPage(MP_Laser entity) => new() { Laser = mapper.Map<MP_LaserViewModel>(entity) };

    /// <summary>
    /// A missing Laser section maps an empty view model onto the entity instead of a null source.
    /// </summary>
    protected override void ToEntity(MP_LaserPageModel model, MP_Laser entity) => mapper.Map(model.Laser ?? new(), entity);

    public Task<MP_LaserPageModel> View(int id, int clinicId, string clinicUserId) => GetById(id, clinicId, clinicUserId);

    /// <summary>
    /// Keeps the clinic's pages whose operation belongs to the patient, orders them by operation
    /// date with the newest first, and passes the query to Read.
    /// </summary>
    public Task<List<MP_LaserPageModel>> GetByPatientId(int patientId, int clinicId, string clinicUserId)
    {
        return Read(Pages(clinicId).Where(l => l.MedicalOperation.PatientId == patientId).OrderByDescending(l => l.MedicalOperation.Date));
    }
}
