/*
 * Serves laser device records through search, statistics and a report export, each gated by its
 * own permission and scoped to the caller's ClinicId and ClinicUserId. The export asks the service
 * for a report path built with the request's Lang, then passes that path to the file helper, which
 * produces the download response.
 */
using ClinicModel.DeviceSection;
using ClinicServer.Middlewares;
using ClinicService.DeviceSection;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.DeviceSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.DeviceSection
{
    public class DeviceLaserController : ApiBaseBusinessController<DeviceLaser, DeviceLaserViewModel, IDeviceLaserService>
    {
        private readonly IFileHelper fileHelper;

        public DeviceLaserController(IDeviceLaserService service, IFileHelper fileHelper)
        {
            ser = service;
            this.fileHelper = fileHelper;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> Search(DeviceLaserSearchModel model)
        {
            // Search, GetStatistics and the export all take the same search model, so the same
            // filters drive the list, the figures and the report.
            var result = await ser.Search(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.ReadStat)]
        public async Task<IActionResult> GetStatistics(DeviceLaserSearchModel model)
        {
            var result = await ser.GetStatistics(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.ExportLaserTransactionReport)]
        public async Task<IActionResult> ExportDeviceLaserReport(DeviceLaserSearchModel model)
        {
            var reportPath = await ser.ExportDeviceLaserReport(model, ClinicId, ClinicUserId, Lang);
            // A null path means no report was produced and returns 400. Otherwise the file
            // helper's result is returned unchanged.
            if (reportPath == null)
            {
                return BadRequest();
            }
            return await fileHelper.DownloadFileURL(reportPath);
        }
    }
}
