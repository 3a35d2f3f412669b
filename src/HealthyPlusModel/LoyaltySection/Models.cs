namespace HealthyPlusModel.LoyaltySection
{
    public class LoyaltyOperationCategoryRate { }
}
