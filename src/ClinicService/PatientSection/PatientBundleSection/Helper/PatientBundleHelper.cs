using AutoMapper;
using ClinicModel.PatientSection.PatientBundleSection;
using HealthyPlusCore.Models.PatientSection.PatientBundleSection;
using HealthyPlusModel;
using HealthyPlusModel.BundleSection;
using HealthyPlusModel.PatientSection.PatientBundleSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientBundleSection.Helper
{
    public interface IPatientBundleHelper
    {
        Task<PatientBundleViewModel> Spread(int patientBundleId, int clinicId);
    }

    public class PatientBundleHelper(ClinicDbContext db, IMapper mapper) : IPatientBundleHelper
    {
        /// <summary>Saves payments less returns as Paid and spreads it over the items in order, each worth its list share of Price - Discount.</summary>
        public async Task<PatientBundleViewModel> Spread(int patientBundleId, int clinicId)
        {
            var pb = await db.Set<PatientBundle>().Include(p => p.PatientBundleConsumings)
                .FirstOrDefaultAsync(p => p.PatientBundleId == patientBundleId && p.ClinicId == clinicId);
            if (pb == null)
                return null;
            var items = await db.Set<BundleItem>().Where(i => i.BundleId == pb.BundleId).OrderBy(i => i.BundleItemId).ToListAsync();
            var moved = await db.Set<PatientBundleItemTransfer>().Where(t => t.PatientBundleId == patientBundleId).ToListAsync();
            pb.Paid = await db.Set<PatientBundlePayment>().Where(p => p.PatientBundleId == patientBundleId).SumAsync(p => p.Amount)
                - await db.Set<ReturnedPatientBundle>().Where(r => r.PatientBundleId == patientBundleId).SumAsync(r => r.Amount);
            await db.SaveChangesAsync();
            var cost = pb.Price - pb.Discount;
            var list = items.Sum(i => i.Price * i.Count);
            var left = pb.Paid;
            var model = mapper.Map<PatientBundleViewModel>(pb);
            model.Items = items.Select(i =>
            {
                var value = list == 0 ? 0 : cost * i.Price * i.Count / list;
                var paid = Math.Max(Math.Min(value, left), 0);
                left -= paid;
                return new PatientBundleItemViewModel { BundleItemId = i.BundleItemId, Count = i.Count, Value = value, Paid = paid,
                    Remaining = i.Count - pb.PatientBundleConsumings.Where(c => c.BundleItemId == i.BundleItemId).Sum(c => c.Count)
                        - moved.Where(t => t.BundleItemId == i.BundleItemId).Sum(t => t.Count) };
            }).ToList();
            return model;
        }
    }
}
