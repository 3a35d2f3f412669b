/*
 * Loyalty points: a points rate per operation category and the redemptions recorded per patient.
 * Points and PointsPerUnit are decimals, so fractional points are kept, and no navigations link
 * these rows to other tables.
 */
namespace HealthyPlusModel.LoyaltySection
{
    public class LoyaltyOperationCategoryRate
    {
        public int LoyaltyOperationCategoryRateId { get; set; }
        public int ClinicId { get; set; }
        public int OperationCategoryId { get; set; }
        public decimal PointsPerUnit { get; set; }
    }
    public class LoyaltyRedemption
    {
        public int LoyaltyRedemptionId { get; set; }
        public int ClinicId { get; set; }
        public int PatientId { get; set; }
        public decimal Points { get; set; }
        public string Note { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedId { get; set; }
    }
}
