/*
 * Reads and saves the clinic's medical rep visit settings through IMedicalRepVisitSettingsService.
 * Both calls are scoped by ClinicId and ClinicUserId, and a null result is mapped to 400.
 */
using ClinicModel.MedicalRepSection;
using ClinicServer.Middlewares;
using ClinicService.MedicalRepSection;
using HealthyPlusCore.Enums.Table;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.MedicalRepSection
{
    // نظام الزيائر الطبيين - إعدادات الزيارات
    public class MedicalRepVisitSettingsController : ApiBaseController
    {
        /// <summary>
        /// The class derives from ApiBaseController rather than the business base, so it keeps its
        /// own service field instead of an inherited ser.
        /// </summary>
        private readonly IMedicalRepVisitSettingsService ser;

        public MedicalRepVisitSettingsController(IMedicalRepVisitSettingsService service)
        {
            ser = service;
        }

        [HttpGet]
        [Authorization(PermissionTypeEnum.Update)]
        public async Task<IActionResult> GetSettings()
        {
            var result = await ser.GetSettings(ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Add)]
        public async Task<IActionResult> SaveSettings(MedicalRepVisitSettingsViewModel model)
        {
            // The service's non-null result is returned in the 200 body rather than an empty 200.
            var result = await ser.SaveSettings(model, ClinicId, ClinicUserId);
            if (result == null)
                return BadRequest();
            return Ok(result);
        }
    }
}
