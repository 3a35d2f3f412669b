/*
 * Groups the loyalty shapes: a rate per operation category, a redeem request and its result, a
 * points summary and individual transactions. Every point value is a decimal.
 */
namespace ClinicModel.LoyaltySection
{
    public class LoyaltyOperationCategoryRateViewModel
    {
        public int LoyaltyOperationCategoryRateId { get; set; }
        public int OperationCategoryId { get; set; }
        public decimal PointsPerUnit { get; set; }
    }
    public class RedeemLoyaltyViewModel
    {
        public int PatientId { get; set; }
        public decimal Points { get; set; }
        public string Note { get; set; }
    }
    public class RedeemLoyaltyResultViewModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public decimal Balance { get; set; }
    }
    public class LoyaltyPointsSummaryViewModel
    {
        public decimal Earned { get; set; }
        public decimal Redeemed { get; set; }
        /// <summary>
        /// Balance is stored, not computed from Earned and Redeemed, so the three values agree only
        /// if whoever fills them sets them that way.
        /// </summary>
        public decimal Balance { get; set; }
    }
    public class LoyaltyPointsTransactionViewModel
    {
        public DateTime Date { get; set; }
        public decimal Points { get; set; }
        public int? OperationRecordId { get; set; }
        public string Description { get; set; }
    }
}
