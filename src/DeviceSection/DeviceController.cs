/*
 * Connects Device and DeviceViewModel to the generic base controller. The constructor only stores
 * the injected IDeviceService in the inherited ser field.
 */
using ClinicService.DeviceSection;
using HealthyPlusCore;
using HealthyPlusCore.Models.DeviceSection;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusModel.DeviceSection;

namespace ClinicServer.Controllers.DeviceSection
{    

    public class DeviceController : ApiBaseBusinessController<Device, DeviceViewModel,IDeviceService>
     {
        public DeviceController(IDeviceService service)
        {
            ser = service;
        }
    }
}
