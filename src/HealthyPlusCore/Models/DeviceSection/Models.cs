/*
 * View model for a device, with its id and name.
 */
namespace HealthyPlusCore.Models.DeviceSection
{
    public class DeviceViewModel
    {
        public int DeviceId { get; set; }
        public string Name { get; set; }
    }
}
