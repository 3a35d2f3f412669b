namespace ClinicModel.MarketingCampaignSection
{
    public class ClinicSmmSenderViewModel { }
    public class MarketingCampaignLaunchModel { }
    public class MarketingCampaignMessageSearchModel { }
    public class MarketingCampaignPreviewModel { }
    public class MarketingCampaignSearchModel { }
    public class PatientAppBannerViewModel { }
    public class SmmWhatsAppLinkStartModel { }
    public class SmmWhatsAppLinkStatusModel { }
    public class SmmWhatsAppRelinkModel { }
}
