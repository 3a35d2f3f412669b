/*
 * Manages a clinic's drugs together with their units. Insert and Edit reconcile the unit list, the
 * searches match by name or code, RemoveLock clears the lock flag, and PrintBarcode renders the
 * drug code as an SVG barcode file. Query loads units ordered by id, and Find, Search and
 * SearchByTerm all use it, so each drug they return carries its units.
 */
using AutoMapper;
using ClinicModel.DrugSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.DrugSection;
using Microsoft.EntityFrameworkCore;
using ZXing;

namespace ClinicService.DrugPriceSection
{
    public interface IDrugService : IBaseBusinessService<Drug, DrugViewModel>
    {
        Task<SearchResponseViewModel> Search(DrugSearchModel model, int clinicId, string clinicUserId);
        Task<List<DrugViewModel>> SearchByTerm(string term, int clinicId, string clinicUserId);
        Task<bool> RemoveLock(int drugId, int clinicId, string clinicUserId);
        Task<string> PrintBarcode(int id, int clinicId, string clinicUserId);
    }

    public class DrugService(ClinicDbContext db, IMapper mapper, IFileHelper fileHelper) : BaseBusinessService<Drug, DrugViewModel>(db, mapper), IDrugService
    {
        protected override IQueryable<Drug> Query(int clinicId)
        {
            return base.Query(clinicId).Include(d => d.DrugUnit.OrderBy(u => u.DrugUnitId));
        }

        public override Task<DrugViewModel> Insert(DrugViewModel model, int clinicId, string clinicUserId)
        {
            // Setting every unit id to zero makes each unit a new row, so ids sent by the client
            // cannot point at existing units.
            model.DrugUnit.ForEach(u => u.DrugUnitId = 0);
            return base.Insert(model, clinicId, clinicUserId);
        }

        public override async Task<DrugViewModel> Edit(DrugViewModel model, int clinicId, string clinicUserId)
        {
            // Returns null when the drug is not found in this clinic.
            var drug = await Find(model.DrugId, clinicId);
            if (drug == null)
                return null;
            // The tracked unit collection is set aside while the model is mapped, so mapping
            // changes only the drug's own fields; it is then put back to be reconciled by id.
            var units = drug.DrugUnit;
            drug.DrugUnit = null;
            mapper.Map(model, drug);
            drug.DrugUnit = units;
            // Stored units whose id is absent from the model are removed. For example, stored
            // units 4, 5 and 6 against model units 4, 6 and a new one with id 0 leave 4 and 6
            // updated, with one unit added.
            units.RemoveAll(u => !model.DrugUnit.Any(m => m.DrugUnitId == u.DrugUnitId));
            foreach (var item in model.DrugUnit)
            {
                var unit = units.FirstOrDefault(u => u.DrugUnitId == item.DrugUnitId);
                // A model unit with no matching stored unit is added as a new unit.
                if (unit == null)
                    units.Add(unit = new DrugUnit());
                mapper.Map(item, unit);
                unit.DrugId = drug.DrugId;
            }
            // ClinicId is set again after mapping, so the edited drug stays in this clinic
            // whatever the model carries.
            drug.ClinicId = clinicId;
            Stamp(db.Entry(drug), "Modified", clinicUserId);
            await db.SaveChangesAsync();
            return mapper.Map<DrugViewModel>(drug);
        }

        public async Task<SearchResponseViewModel> Search(DrugSearchModel model, int clinicId, string clinicUserId)
        {
            var query = Query(clinicId);
            // Name matches without regard to case anywhere in the name, while code must match
            // exactly; filters combine with AND and results are ordered by name.
            if (!string.IsNullOrEmpty(model.Name))
                query = query.Where(d => d.Name.ToLower().Contains(model.Name.ToLower()));
            if (!string.IsNullOrEmpty(model.Code))
                query = query.Where(d => d.Code == model.Code);
            if (model.DrugCategoryId != null)
                query = query.Where(d => d.DrugCategoryId == model.DrugCategoryId);
            if (model.DrugCompanyId != null)
                query = query.Where(d => d.DrugCompanyId == model.DrugCompanyId);
            return await Page(query.OrderBy(d => d.Name), model);
        }

        public async Task<List<DrugViewModel>> SearchByTerm(string term, int clinicId, string clinicUserId)
        {
            // A null term becomes empty, and every name contains the empty string, so a null or
            // empty term returns all of the clinic's drugs.
            term ??= "";
            var drugs = await Query(clinicId).Where(d => d.Name.ToLower().Contains(term.ToLower()) || d.Code == term).OrderBy(d => d.Name).ToListAsync();
            return mapper.Map<List<DrugViewModel>>(drugs);
        }

        public async Task<bool> RemoveLock(int drugId, int clinicId, string clinicUserId)
        {
            var drug = await Find(drugId, clinicId);
            if (drug == null)
                return false;
            // Only clears the flag; nothing in this service sets it.
            drug.IsLocked = false;
            Stamp(db.Entry(drug), "Modified", clinicUserId);
            await db.SaveChangesAsync();
            return true;
        }

        public async Task<string> PrintBarcode(int id, int clinicId, string clinicUserId)
        {
            var drug = await Find(id, clinicId);
            // Returns null when the drug is missing or has no code.
            if (string.IsNullOrEmpty(drug?.Code))
                return null;
            // Code 128 barcode, 300 by 80 with a margin of 10, written as SVG markup.
            var writer = new BarcodeWriterSvg
            {
                Format = BarcodeFormat.CODE_128,
                Options = { Height = 80, Width = 300, Margin = 10 }
            };
            // The file is named by drug id.
            return await fileHelper.WriteFile($"barcode_{drug.DrugId}.svg", writer.Write(drug.Code).Content);
        }
    }
}
