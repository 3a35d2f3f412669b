/*
 * Lists and edits the per-unit prices of a clinic's drugs, limiting both reads and writes through
 * the owning drug's ClinicId.
 */
using ClinicModel.DrugPriceSection;
using HealthyPlusModel;
using HealthyPlusModel.DrugSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.DrugPriceSection
{
    public interface IDrugPriceService
    {
        Task<List<DrugPriceViewModel>> GetPrices(int clinicId, string clinicUserId);
        Task<(bool, string)> UpdateUnitPrice(UpdateDrugUnitPriceModel model, int clinicId, string clinicUserId);
    }

    public class DrugPriceService(ClinicDbContext db) : IDrugPriceService
    {
        public Task<List<DrugPriceViewModel>> GetPrices(int clinicId, string clinicUserId)
        {
            // Ordered by drug name, then by unit id, so the units of one drug keep a stable order.
            return db.Set<DrugUnit>().Where(u => u.Drug.ClinicId == clinicId).OrderBy(u => u.Drug.Name).ThenBy(u => u.DrugUnitId)
                .Select(u => new DrugPriceViewModel
                {
                    DrugUnitId = u.DrugUnitId,
                    DrugId = u.DrugId,
                    DrugName = u.Drug.Name,
                    UnitId = u.UnitId,
                    UnitName = u.Unit.Name,
                    Price = u.Price
                }).ToListAsync();
        }

        public async Task<(bool, string)> UpdateUnitPrice(UpdateDrugUnitPriceModel model, int clinicId, string clinicUserId)
        {
            // A unit whose drug belongs to another clinic is treated the same as a missing one.
            var unit = await db.Set<DrugUnit>().Include(u => u.Drug).FirstOrDefaultAsync(u => u.DrugUnitId == model.DrugUnitId && u.Drug.ClinicId == clinicId);
            if (unit == null)
                return (false, "Drug unit not found");
            unit.Price = model.Price;
            // The modified fields set here are the drug's, not the unit's, so a price change shows
            // up as a change to the drug.
            unit.Drug.ModifiedId = clinicUserId;
            unit.Drug.ModifiedDate = DateTime.Now;
            await db.SaveChangesAsync();
            // Success carries a null message; failure carries the reason text.
            return (true, null);
        }
    }
}
