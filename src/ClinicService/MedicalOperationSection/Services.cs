/*
 * Declares the medical operation type lookup service. Its class has no members, so all its
 * behaviour comes from BaseSystemLookupService for MedicalOperationType.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models.MedicalOperationSection;
using HealthyPlusModel;
using HealthyPlusModel.MedicalOperationSection;

namespace ClinicService.MedicalOperationSection
{
    public interface IMedicalOperationTypeService : IBaseSystemLookupService<MedicalOperationType, MedicalOperationTypeViewModel>
    {
    }
    public class MedicalOperationTypeService(ClinicDbContext db, IMapper mapper) : BaseSystemLookupService<MedicalOperationType, MedicalOperationTypeViewModel>(db, mapper), IMedicalOperationTypeService
    {
    }
}
