/*
 * Works out patient loyalty points from performed operations and recorded redemptions. Each clinic
 * sets a points-per-unit rate for each operation category through UpsertRate. Transactions derives
 * earned points from the patient's operation records whose category has a rate, and adds
 * redemptions as negative entries. The balance, summary and transaction list are all computed from
 * that list on each call rather than read from a stored balance.
 */
using AutoMapper;
using ClinicModel.LoyaltySection;
using HealthyPlusModel;
using HealthyPlusModel.LoyaltySection;
using HealthyPlusModel.OperationRecordSection;
using HealthyPlusModel.OperationSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.LoyaltySection
{
    public interface ILoyaltyService
    {
        Task<List<LoyaltyOperationCategoryRateViewModel>> GetRates(int clinicId, string clinicUserId);
        Task<LoyaltyOperationCategoryRateViewModel> UpsertRate(LoyaltyOperationCategoryRateViewModel model, int clinicId, string clinicUserId);
        Task<decimal> GetPatientPointsBalance(int patientId, int clinicId, string clinicUserId);
        Task<LoyaltyPointsSummaryViewModel> GetPatientPointsSummary(int patientId, int clinicId, string clinicUserId);
        Task<List<LoyaltyPointsTransactionViewModel>> GetPatientPointsTransactions(int patientId, int clinicId, string clinicUserId, int take, int skip);
        Task<RedeemLoyaltyResultViewModel> Redeem(RedeemLoyaltyViewModel model, int clinicId, string clinicUserId);
    }

    public class LoyaltyService(ClinicDbContext db, IMapper mapper) : ILoyaltyService
    {
        public async Task<List<LoyaltyOperationCategoryRateViewModel>> GetRates(int clinicId, string clinicUserId) =>
            mapper.Map<List<LoyaltyOperationCategoryRateViewModel>>(await db.Set<LoyaltyOperationCategoryRate>().Where(r => r.ClinicId == clinicId).ToListAsync());

        /// <summary>
        /// Returns null if the category is not this clinic's. Otherwise it updates the clinic's
        /// existing rate for that category or adds one, so this method keeps one rate per clinic
        /// and category.
        /// </summary>
        public async Task<LoyaltyOperationCategoryRateViewModel> UpsertRate(LoyaltyOperationCategoryRateViewModel model, int clinicId, string clinicUserId)
        {
            if (!await db.Set<OperationCategory>().AnyAsync(c => c.ClinicId == clinicId && c.OperationCategoryId == model.OperationCategoryId))
                return null;
            var rate = await db.Set<LoyaltyOperationCategoryRate>().FirstOrDefaultAsync(r => r.ClinicId == clinicId && r.OperationCategoryId == model.OperationCategoryId);
            if (rate == null)
                db.Add(rate = new LoyaltyOperationCategoryRate { ClinicId = clinicId, OperationCategoryId = model.OperationCategoryId });
            rate.PointsPerUnit = model.PointsPerUnit;
            await db.SaveChangesAsync();
            return mapper.Map<LoyaltyOperationCategoryRateViewModel>(rate);
        }

        /// <summary>
        /// The sum of all earned and redeemed entries.
        /// </summary>
        public async Task<decimal> GetPatientPointsBalance(int patientId, int clinicId, string clinicUserId) => (await Transactions(patientId, clinicId)).Sum(t => t.Points);

        public async Task<LoyaltyPointsSummaryViewModel> GetPatientPointsSummary(int patientId, int clinicId, string clinicUserId)
        {
            var points = (await Transactions(patientId, clinicId)).Select(t => t.Points).ToList();
            // Earned sums the positive entries and Redeemed negates the sum of the negative ones,
            // so both come out positive. Earnings of 100 and 50 with a redemption of 30 give
            // Earned 150, Redeemed 30 and Balance 120.
            return new LoyaltyPointsSummaryViewModel { Earned = points.Where(p => p > 0).Sum(), Redeemed = -points.Where(p => p < 0).Sum(), Balance = points.Sum() };
        }

        /// <summary>
        /// Paging runs in memory over the full newest-first list; skip 10 and take 10 return the
        /// 11th to 20th entries.
        /// </summary>
        public async Task<List<LoyaltyPointsTransactionViewModel>> GetPatientPointsTransactions(int patientId, int clinicId, string clinicUserId, int take, int skip) =>
            (await Transactions(patientId, clinicId)).Skip(skip).Take(take).ToList();

        public async Task<RedeemLoyaltyResultViewModel> Redeem(RedeemLoyaltyViewModel model, int clinicId, string clinicUserId)
        {
            var balance = await GetPatientPointsBalance(model.PatientId, clinicId, clinicUserId);
            // Zero or negative points get "Points must be positive", and more points than the
            // balance get the insufficient-balance message. Both return the current balance with
            // Success left unset.
            if (model.Points <= 0 || model.Points > balance)
                return new RedeemLoyaltyResultViewModel { Message = model.Points > 0 ? "Insufficient points balance" : "Points must be positive", Balance = balance };
            db.Add(new LoyaltyRedemption { ClinicId = clinicId, PatientId = model.PatientId, Points = model.Points, Note = model.Note, CreatedDate = DateTime.Now, CreatedId = clinicUserId });
            await db.SaveChangesAsync();
            // The returned balance is worked out from the balance read before the redemption
            // rather than read again.
            return new RedeemLoyaltyResultViewModel { Success = true, Balance = balance - model.Points };
        }

        private async Task<List<LoyaltyPointsTransactionViewModel>> Transactions(int patientId, int clinicId)
        {
            // Inner join on category and clinic, so a record whose operation category has no rate
            // earns nothing and is left out. Points are (Price − Discount) × PointsPerUnit; a
            // price of 200, a discount of 50 and a rate of 2 give 300.
            var earned = await (from r in db.Set<OperationRecord>()
                                where r.ClinicId == clinicId && r.PatientId == patientId
                                join rate in db.Set<LoyaltyOperationCategoryRate>()
                                    on new { r.Operation.OperationCategoryId, r.ClinicId } equals new { rate.OperationCategoryId, rate.ClinicId }
                                select new LoyaltyPointsTransactionViewModel { Date = r.Date, Points = (r.Price - r.Discount) * rate.PointsPerUnit, OperationRecordId = r.OperationRecordId, Description = r.Operation.Name }).ToListAsync();
            // Redemptions are negated so they subtract in sums, and they carry no
            // OperationRecordId.
            var redeemed = await db.Set<LoyaltyRedemption>().Where(x => x.ClinicId == clinicId && x.PatientId == patientId)
                .Select(x => new LoyaltyPointsTransactionViewModel { Date = x.CreatedDate, Points = -x.Points, Description = x.Note }).ToListAsync();
            // Earned entries of zero or less are dropped, for example when the discount equals the
            // price; the merged list runs newest first.
            return earned.Where(t => t.Points > 0).Concat(redeemed).OrderByDescending(t => t.Date).ToList();
        }
    }
}
