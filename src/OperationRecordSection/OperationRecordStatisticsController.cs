/*
 * Provides operation record statistics either as search results or as an exported report file,
 * both built by the statistics service from the same search model. Search returns the service
 * result directly, while the report action receives a file path and lets the file helper produce
 * the download. In both actions a null from the service becomes a 400.
 */
using ClinicModel.OperationRecordSection;
using ClinicServer.Middlewares;
using ClinicService.OperationRecordSection;
using ClinicService.OperationSection;
using Microsoft.AspNetCore.Mvc;
using HealthyPlusCore.Enums.Table;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusModel.OperationRecordSection;

namespace ClinicServer.Controllers.OperationRecordSection
{
    public class OperationRecordStatisticsController : ApiBaseController
    {
        private IOperationRecordStatisticsService service;
        private IFileHelper fileHelper;

        public OperationRecordStatisticsController(IOperationRecordStatisticsService service, IFileHelper fileHelper)
        {
            this.service = service;
            this.fileHelper = fileHelper;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Search)]
        public async Task<IActionResult> Search(OperationRecordStatisticsSearchModel model)
        {
            var result = await service.Search(model, ClinicId, ClinicUserId);

            if (result == null)
                return BadRequest();
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> OperationRecordStatisticsReport(OperationRecordStatisticsSearchModel model)
        {
            // The report language is fixed to "ar" here, as it is in the operation record report.
            var filePath = await service.ExportOperationRecordStatisticsReport(model, ClinicId, ClinicUserId, "ar");
            
            if (filePath == null)
                return BadRequest();
            
            return await fileHelper.DownloadFileURL(filePath);
        }
    }
}
