/*
 * Serves company money transactions over HTTP, adding a search and a statistics endpoint to the
 * base actions. Both take the same search model and pass it, with the caller's clinic and user
 * ids, to the transaction service. A null result becomes 400.
 */
using ClinicModel.PatientSection.Lookup;
using ClinicServer.Middlewares;
using ClinicService.PatientSection.Lookup;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.PatientSection.Lookup;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.Lookup
{
    public class CompanyMoneyTransactionController : ApiBaseBusinessController<CompanyMoneyTransaction, CompanyMoneyTransactionViewModel, ICompanyMoneyTransactionService>
    {
        public CompanyMoneyTransactionController(ICompanyMoneyTransactionService service)
        {
            ser = service;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(CompanyMoneyTransactionsSearchModel model)
        {
            // A null result becomes 400; an empty non-null result is returned with 200.
            var searchResult = await ser.Search(model, ClinicId, ClinicUserId);
            if (searchResult == null)
            {
                return BadRequest();
            }
            return Ok(searchResult);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View, PermissionTypeEnum.Statistics, PermissionTypeEnum.Report)]
        public async Task<IActionResult> Statistics(CompanyMoneyTransactionsSearchModel model)
        {
            // Uses the same search model as Search but returns aggregated figures from the
            // service. It accepts the View, Statistics or Report permissions as listed.
            var searchResult = await ser.Statistics(model, ClinicId, ClinicUserId);
            if (searchResult == null)
            {
                return BadRequest();
            }
            return Ok(searchResult);
        }
    }
}
