/*
 * Serves doctor money transaction queries, a filtered search and statistics, through the injected
 * service. Both actions take the same search model type and add the clinic and user context from
 * the base controller. Each action turns a null service result into a 400 with no body.
 */
using ClinicModel.MedicalStaffSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalStaffSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusModel.MedicalStaffSection;
using Microsoft.AspNetCore.Mvc;


namespace ClinicServer.Controllers.MedicalStaffSection
{
    public class DoctorMoneyTransactionController : ApiBaseBusinessController<DoctorMoneyTransaction, DoctorMoneyTransactionViewModel, IDoctorMoneyTransactionService>
    {
      


        public DoctorMoneyTransactionController(IDoctorMoneyTransactionService service) : base()
        {
            // The inherited actions and both actions here call through ser, so it is set before
            // any request.
            this.ser = service;
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Search(DoctorMoneyTransactionSearchModel model)
        {
            var viewModel = await ser.Search(model, ClinicId, ClinicUserId);
            if (viewModel == null)
                return BadRequest();
            return Ok(viewModel);
        }
        [HttpPost]
        [Authorization(PermissionTypeEnum.Select)]
        public async Task<IActionResult> Statistics(DoctorMoneyTransactionSearchModel model)
        {
           
            // Uses the same filter model type as Search, so one filter body can be sent to either
            // action.
            var result = await ser.Statistics(model, ClinicId, ClinicUserId);
            if (result== null)
                return BadRequest();
            return Ok(result);
        }
  
     
    }
}
