namespace ClinicService.MarketingCampaignSection
{
    public interface IClinicSmmSenderService { }
    public interface IMarketingCampaignService { }
    public interface IPatientAppBannerService { }
    public class ClinicSmmSenderService : IClinicSmmSenderService { }
    public class MarketingCampaignService : IMarketingCampaignService { }
    public class PatientAppBannerService : IPatientAppBannerService { }
}
