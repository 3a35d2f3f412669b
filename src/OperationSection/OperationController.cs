/*
 * Serves operations over HTTP. It overrides the base get-by-id, insert and edit actions so that
 * each passes the caller's clinic and user ids to the operation service. It also adds search, term
 * search and lock removal. A null service result becomes 400, and for lock removal a false result
 * does; otherwise the action returns 200 with the result.
 */
using ClinicServer.Middlewares;
using ClinicService.OperationSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.OperationSection;
using HealthyPlusModel.OperationSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.OperationSection
{
    public class OperationController : ApiBaseBusinessController<Operation, OperationViewModel, IOperationService>
    {
        public OperationController(IOperationService service)
        {
            ser = service;
        }

        [HttpGet]
        [ActionName("getbyid")]
        [Route("{id}")]
        [Authorization(PermissionTypeEnum.Report)]
        public override async Task<IActionResult> GetById(int id)
        {
            // Unlike the base lookup, this passes the clinic and user ids to the service, and it
            // requires the Report permission.
            var result = await ser.GetById(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(OperationSearchModel model)
        {
            var searchResult = await ser.Search(model, ClinicId, ClinicUserId);
            if (searchResult == null)
            {
                return BadRequest();
            }
            return Ok(searchResult);
        }

        [HttpGet]
        public async Task<IActionResult> SearchByTerm(string term, string includeIds)
        {
            var searchResult = await ser.SearchByTerm(term, includeIds, ClinicId, ClinicUserId);
            if (searchResult == null)
            {
                return BadRequest();
            }
            return Ok(searchResult);
        }

        [HttpGet]
        [ActionName("RemoveLock")]
        [Route("{operationId}")]
        [Authorization(PermissionTypeEnum.Admin)]
        public virtual async Task<IActionResult> RemoveLock(int operationId)
        {
            // Requires the Admin permission. False becomes 400, and true is returned as a 200 body
            // of true.
            var result = await ser.RemoveLock(operationId, ClinicId, ClinicUserId);
            if (!result)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPost]
        [ActionName("insert")]
        [Authorization(PermissionTypeEnum.Add)]
        public override async Task<IActionResult> Insert(OperationViewModel model)
        {
            // Overrides the base insert to pass the clinic and user ids; a null result becomes
            // 400.
            var result = await ser.Insert(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPut]
        [ActionName("edit")]
        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.FullDelete)]
        public override async Task<IActionResult> Edit(OperationViewModel model)
        {
            // Overrides the base edit in the same way, and accepts either the Edit or the
            // FullDelete permission as listed.
            var result = await ser.Edit(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }
    }
}
