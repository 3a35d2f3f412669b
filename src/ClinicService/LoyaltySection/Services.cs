namespace ClinicService.LoyaltySection
{
    public interface ILoyaltyService { }
    public class LoyaltyService : ILoyaltyService { }
}
