/*
 * Forwards patient payment operations to IPatientMoneyTransactionService with the caller's
 * ClinicId and ClinicUserId: paying, editing, deleting, searching and refunding transactions. Pay,
 * delete and refund get a bool back and answer 400 on false. Edit and search answer 400 on null.
 * Only Search catches exceptions.
 */
using ClinicModel.PatientSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.PatientSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection
{
    public class PatientMoneyTransactionController : ApiBaseController
    {
        private IPatientMoneyTransactionService service;
        public PatientMoneyTransactionController(IPatientMoneyTransactionService service)
        {
            this.service = service;
        }

        [HttpPost, ActionName("paymoney"), Authorization(PermissionTypeEnum.Add)]
        public async Task<IActionResult> Insert(PatientMoneyTransactionViewModel model)
        {
            // PayMoney reports only success, so the 200 body is just true.
            var res = await service.PayMoney(model, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        /// <summary>
        /// Listed with both the Edit and CreditNote permission values. EditPayMoney returns the
        /// updated model or null.
        /// </summary>
        [HttpPut, ActionName("edit"), Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.CreditNote)]
        public async Task<IActionResult> Edit(PatientMoneyTransactionViewModel model)
        {
            var res = await service.EditPayMoney(model, ClinicId, ClinicUserId);

            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpDelete, ActionName("delete"), Route("{id}"), Authorization(PermissionTypeEnum.Delete)]
        public async Task<IActionResult> Delete(int id)
        {
            var res = await service.Delete(id, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok();
        }

        [HttpPost, Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(PatientMoneyTransactionSearchModel model)
        {
            try
            {
                // Non-positive patient ids such as 0 or -5 are sent to the service as null, while
                // 3 stays 3.
                if (model.PatientId is not null && model.PatientId <= 0)
                    model.PatientId = null;

                var res = await service.Search(model, ClinicId, ClinicUserId);
                if (res is null)
                {
                    return BadRequest();
                }

                return Ok(res);
            }
            catch (Exception ex)
            {
                // A failure becomes a problem-details response with status 400, the exception
                // message as the detail and a fixed title.
                return Problem(ex.Message, null, StatusCodes.Status400BadRequest, "PatientMoneyTransaction Search Failed");
            }
        }

        [HttpPut, ActionName("refund"), Authorization(PermissionTypeEnum.Refund)]
        public async Task<IActionResult> Refund(PatientMoneyTransactionViewModel model)
        {
            // Refund answers 200 with no body on success.
            var res = await service.Refund(model, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok();
        }
    }
}
