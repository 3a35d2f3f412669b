/*
 * Exposes plain CRUD for a clinic's devices through the base business service, with no added
 * rules.
 */
using AutoMapper;
using HealthyPlusCore;
using HealthyPlusCore.Models.DeviceSection;
using HealthyPlusModel;
using HealthyPlusModel.DeviceSection;

namespace ClinicService.DeviceSection
{
    public interface IDeviceService : IBaseBusinessService<Device, DeviceViewModel>
    {
    }
    public class DeviceService(ClinicDbContext db, IMapper mapper) : BaseBusinessService<Device, DeviceViewModel>(db, mapper), IDeviceService
    {
    }
}
