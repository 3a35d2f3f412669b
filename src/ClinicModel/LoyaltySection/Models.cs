namespace ClinicModel.LoyaltySection
{
    public class LoyaltyOperationCategoryRateViewModel { }
    public class RedeemLoyaltyViewModel { }
}
