/*
 * Records consumables used in an operation record by reusing the generic consumable service. It
 * gives that service the stock helper and the operation-record-consumable stock transaction type,
 * and adds a paged search by record.
 */
using AutoMapper;
using ClinicModel.OperationRecordSection;
using ClinicService.StockTransactionSection;
using ClinicService.StockTransactionSection.Helper;
using HealthyPlusCore;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicService.OperationRecordSection
{
    public interface IOperationRecordConsumableService : IBaseBusinessService<OperationRecordConsumable, OperationRecordConsumableViewModel>
    {
        Task<SearchResponseViewModel> Search(OperationRecordConsumableSearchModel model, int clinicId, string clinicUserId);
        Task<bool> UpdatePrices(int operationRecordId);
    }

    public class OperationRecordConsumableService(ClinicDbContext db, IMapper mapper, IStockTransactionHelper stock)
        : ConsumableService<OperationRecordConsumable, OperationRecordConsumableViewModel, OperationRecord>(db, mapper, stock, StockTransactionTypeEnum.OperationRecordConsumable), IOperationRecordConsumableService
    {
        public Task<SearchResponseViewModel> Search(OperationRecordConsumableSearchModel model, int clinicId, string clinicUserId)
        {
            // A null OperationRecordId returns every consumable from Query. Ordering by id keeps
            // page boundaries stable between requests.
            return Page(Query(clinicId).Where(c => model.OperationRecordId == null || c.OperationRecordId == model.OperationRecordId).OrderBy(c => c.OperationRecordConsumableId), model);
        }
    }
}
