namespace HealthyPlusModel.DeviceSection
{
    public class Device
    {
        public int DeviceId { get; set; }
        public int ClinicId { get; set; }
        public string Name { get; set; }
    }
    public class DeviceDailyLog { }
    public class DeviceLaser { }
}
