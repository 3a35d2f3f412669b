using AutoMapper;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicService.ClinicSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using Microsoft.EntityFrameworkCore;

namespace ClinicService.PatientSection.PatientPackageSection
{
    public interface IReturnedPatientMoneyPackageService : IBaseBusinessService<ReturnedPatientMoneyPackage, ReturnedPatientMoneyPackageViewModel>
    {
    }

    /// <summary>Money paid back out of a package: lowers its balance, with its cash going out.</summary>
    public class ReturnedPatientMoneyPackageService(ClinicDbContext db, IMapper mapper, IMoneyTransactionHelper moneyHelper)
        : BaseBusinessService<ReturnedPatientMoneyPackage, ReturnedPatientMoneyPackageViewModel>(db, mapper), IReturnedPatientMoneyPackageService
    {
        private const MoneyTransactionTypeEnum Type = MoneyTransactionTypeEnum.ReturnedPatientMoneyPackage;

        public override Task<ReturnedPatientMoneyPackageViewModel> Insert(ReturnedPatientMoneyPackageViewModel model, int clinicId, string clinicUserId)
        {
            var returned = mapper.Map<ReturnedPatientMoneyPackage>(model);
            returned.ReturnedPatientMoneyPackageId = 0;
            returned.ClinicId = clinicId;
            return Save(returned, returned.Amount, clinicId, clinicUserId);
        }

        public override async Task<ReturnedPatientMoneyPackageViewModel> Edit(ReturnedPatientMoneyPackageViewModel model, int clinicId, string clinicUserId)
        {
            var returned = await Find(model.ReturnedPatientMoneyPackageId, clinicId);
            if (returned == null)
                return null;
            model.PatientMoneyPackageId = returned.PatientMoneyPackageId;
            var change = model.Amount - returned.Amount;
            return await Save(mapper.Map(model, returned), change, clinicId, clinicUserId);
        }

        private async Task<ReturnedPatientMoneyPackageViewModel> Save(ReturnedPatientMoneyPackage returned, decimal change, int clinicId, string clinicUserId)
        {
            var package = await db.Set<PatientMoneyPackage>().FirstOrDefaultAsync(p => p.PatientMoneyPackageId == returned.PatientMoneyPackageId && p.ClinicId == clinicId);
            if (package == null || returned.Amount <= 0 || change > package.Balance)
                return null;
            package.Balance -= change;
            if (returned.Date == default)
                returned.Date = DateTime.Now;
            if (returned.ReturnedPatientMoneyPackageId == 0)
                db.Add(returned);
            await using var transaction = await db.Database.BeginTransactionAsync();
            await db.SaveChangesAsync();
            await moneyHelper.Remove(Type, returned.ReturnedPatientMoneyPackageId, clinicId);
            if (await moneyHelper.Add(Type, returned.ReturnedPatientMoneyPackageId, -returned.Amount, package.PaymentMethod, package.ClinicBranchId,
                returned.ClinicLockerId, returned.Date, clinicId, clinicUserId) == null)
                return null;
            await transaction.CommitAsync();
            return mapper.Map<ReturnedPatientMoneyPackageViewModel>(returned);
        }

        public override async Task<bool> Delete(int id, int clinicId, string clinicUserId)
        {
            var returned = await Find(id, clinicId);
            if (returned == null || !await base.Delete(id, clinicId, clinicUserId))
                return false;
            await db.Set<PatientMoneyPackage>().Where(p => p.PatientMoneyPackageId == returned.PatientMoneyPackageId)
                .ExecuteUpdateAsync(s => s.SetProperty(p => p.Balance, p => p.Balance + returned.Amount));
            await moneyHelper.Remove(Type, id, clinicId);
            return true;
        }
    }
}
