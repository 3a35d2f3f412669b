/*
 * Handles patient money packages on top of the generic business controller: editing, searching,
 * paying with a package, and paying or undoing bundle payments made with a package. Every call
 * hands ClinicId and ClinicUserId to IPatientMoneyPackageService. Actions with bool results turn
 * false into 400 and otherwise return true, while Search turns null into 400.
 */
using ClinicModel.PatientSection;
using ClinicModel.PatientSection.PatientPackageSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection.PatientPackageSection;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models.PatientSection.PatientBundleSection;
using HealthyPlusModel.PatientSection.PatientPackageSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection.PatientPackageSection
{
    public class PatientMoneyPackageController : ApiBaseBusinessController<PatientMoneyPackage, PatientMoneyPackageViewModel, IPatientMoneyPackageService>
    {
        public PatientMoneyPackageController(IPatientMoneyPackageService service)
        {
            ser = service;
        }

        [Authorization(PermissionTypeEnum.Edit, PermissionTypeEnum.CreditNote)]
        public override async Task<IActionResult> Edit(PatientMoneyPackageViewModel model)
        {
            var res = await ser.EditPatientMoneyPackage(model, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpPost, Authorization(PermissionTypeEnum.PayWithPackage)]
        public async Task<IActionResult> PayWithPackage(PayWithPackageViewModel model)
        {
            // PayWithPackage and PayBundleWithPackage take the same PayWithPackageViewModel but
            // call different service methods under different permissions.
            var res = await ser.PayWithPackage(model, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpPost, Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(PatientMoneyPackageSearchModel model)
        {
            var res = await ser.Search(model, ClinicId, ClinicUserId);

            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpPost, Authorization(PermissionTypeEnum.PayBundleWithPackage)]
        public async Task<IActionResult> PayBundleWithPackage(PayWithPackageViewModel model)
        {
            var res = await ser.PayBundleWithPackage(model, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpDelete, Authorization(PermissionTypeEnum.DeleteBundlePaymentWithPackage)]
        [Route("{id}")]
        public async Task<IActionResult> DeleteBundlePaymentWithPackage(int id)
        {
            // Undoes a bundle payment by its id. Only the service's bool outcome reaches the
            // caller.
            var res = await ser.DeleteBundlePaymentWithPackage(id, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok(res);
        }
    }
}
