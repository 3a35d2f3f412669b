namespace ClinicModel.DeviceSection
{
    public class DeviceDailyLogAttachment { }
    public class DeviceDailyLogDashboardModel { }
    public class DeviceDailyLogSearchModel { }
    public class DeviceDailyLogViewModel { }
    public class DeviceLaserSearchModel { }
    public class DeviceLaserViewModel { }
    public class ResolveVarianceModel { }
}
