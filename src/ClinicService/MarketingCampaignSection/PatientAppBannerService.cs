/*
 * Exposes patient app banners through BaseBusinessService for PatientAppBanner and its view model.
 * The class adds no members of its own, so all its behaviour is inherited.
 */
using AutoMapper;
using ClinicModel.MarketingCampaignSection;
using HealthyPlusCore;
using HealthyPlusModel;
using HealthyPlusModel.MarketingCampaignSection;

namespace ClinicService.MarketingCampaignSection
{
    public interface IPatientAppBannerService : IBaseBusinessService<PatientAppBanner, PatientAppBannerViewModel>
    {
    }

    public class PatientAppBannerService(ClinicDbContext db, IMapper mapper)
        : BaseBusinessService<PatientAppBanner, PatientAppBannerViewModel>(db, mapper), IPatientAppBannerService
    {
    }
}
