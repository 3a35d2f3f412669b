/*
 * Records daily meter readings for clinic devices as opening and closing entries, and provides
 * variance resolution, dashboard and search views, and photo attachments. Readings arrive as
 * multipart forms. The service saves the log first, then UploadAttachmentFile sends any photo to
 * the storage provider named in the clinic's general configuration and records the returned paths
 * through the service. Downloads and links read the attachment's stored provider and BackupPath
 * and call the matching Azure, AWS or Google Drive service. The partType label is passed to every
 * storage call, so uploads, downloads and link requests all use the same value.
 */
using ClinicModel.DeviceSection;
using ClinicServer.Middlewares;
using ClinicService.DeviceSection;
using DraleTecCommonHelper;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.DeviceSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.DeviceSection
{
    public class DeviceDailyLogController : ApiBaseBusinessController<DeviceDailyLog, DeviceDailyLogViewModel, IDeviceDailyLogService>
    {
        /// <summary>
        /// All three storage clients are injected. Which one runs is chosen per call: from the
        /// configuration on upload, and from the stored attachment on read.
        /// </summary>
        private readonly IAwsService awsService;
        private readonly IAzureService azureService;
        private readonly IGoogleDriveService googleDriveService;
        private readonly IBaseCommonHelper commonService;
        private readonly string partType = "device-daily-log";

        public DeviceDailyLogController(IDeviceDailyLogService service,
            IAwsService awsService, IAzureService azureService, IGoogleDriveService googleDriveService, IBaseCommonHelper commonService)
        {
            // Every action here reaches the service through the base class's ser field, which is
            // assigned here.
            ser = service;
            this.awsService = awsService;
            this.azureService = azureService;
            this.googleDriveService = googleDriveService;
            this.commonService = commonService;
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> GetDashboard(DeviceDailyLogDashboardModel model)
        {
            var result = await ser.GetDashboard(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> Search(DeviceDailyLogSearchModel model)
        {
            var result = await ser.Search(model, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpGet]
        [Route("get-day-detail/{id}")]
        [Authorization(PermissionTypeEnum.ReadDetail)]
        public async Task<IActionResult> GetDayDetail(int id)
        {
            var result = await ser.GetDayDetail(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            return Ok(result);
        }

        [HttpGet]
        [Route("pending-issues-count")]
        [Authorization(PermissionTypeEnum.Read)]
        public async Task<IActionResult> GetPendingIssuesCount()
        {
            // The count is wrapped in an object with a Count property rather than returned as a
            // bare number, and a zero count still returns 200.
            var count = await ser.GetPendingIssuesCount(ClinicId);
            return Ok(new { Count = count });
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> InsertOpeningReading()
        {
            try
            {
                // Fields are read directly from the multipart form instead of through model
                // binding, so the values and the photo come from one request body.
                var form = await Request.ReadFormAsync();

                // DeviceId, LogDate and Reading are required and must parse, and any missing or
                // malformed value returns 400 before the service is called. DateTime.TryParse uses
                // the server's current culture, so the accepted date format follows that culture.
                if (!int.TryParse(form["DeviceId"], out var deviceId))
                {
                    return BadRequest();
                }
                if (!DateTime.TryParse(form["LogDate"], out var logDate))
                {
                    return BadRequest();
                }
                if (!long.TryParse(form["Reading"], out long reading))
                {
                    return BadRequest();
                }
                // The TryParse result is ignored, so a missing or unparseable flag leaves the
                // value false. bool.TryParse ignores letter case, so "True" and "true" both set
                // it.
                bool.TryParse(form["IsLate"], out var isLate);
                bool.TryParse(form["IsInferred"], out var isInferred);
                var notes = form["Notes"];

                // The log has to exist before the photo upload, because the attachment is stored
                // under its DeviceDailyLogId.
                var log = await ser.InsertOpeningReading(deviceId, logDate, reading, isLate, isInferred, notes, ClinicId, ClinicUserId);
                if (log == null)
                {
                    return BadRequest();
                }

                // handle photo
                var file = form.Files["File"];
                // A zero-length file counts as no photo. The upload's return value is not checked,
                // so the response carries the log id even when no storage provider is configured
                // and the photo is not stored.
                if (file != null && file.Length > 0)
                {
                    await UploadAttachmentFile(log.DeviceDailyLogId, DeviceDailyLogReadingTypeEnum.Opening, file);
                }

                return Ok(new { DeviceDailyLogId = log.DeviceDailyLogId });
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> InsertClosingReading()
        {
            try
            {
                var form = await Request.ReadFormAsync();
                // A closing reading is tied to an existing log by its id, not by device and date.
                // The log the service returns carries Variance, VarianceTypeId and StatusId, and
                // the response passes these back with the id.
                if (!int.TryParse(form["DeviceDailyLogId"], out var logId))
                {
                    return BadRequest();
                }
                if (!long.TryParse(form["Reading"], out long reading))
                {
                    return BadRequest();
                }
                var notes = form["Notes"];

                var log = await ser.InsertClosingReading(logId, reading, notes, ClinicId, ClinicUserId);
                if (log == null)
                {
                    return BadRequest();
                }

                // handle photo
                var file = form.Files["File"];
                if (file != null && file.Length > 0)
                {
                    await UploadAttachmentFile(log.DeviceDailyLogId, DeviceDailyLogReadingTypeEnum.Closing, file);
                }

                return Ok(new {
                    DeviceDailyLogId = log.DeviceDailyLogId,
                    Variance = log.Variance,
                    VarianceTypeId = log.VarianceTypeId,
                    StatusId = log.StatusId
                });
            }
            catch (Exception ex)
            {
                // Any exception from form parsing, the service or storage becomes a 400 that
                // carries the exception message.
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.Insert)]
        public async Task<IActionResult> UploadReadingPhoto()
        {
            try
            {
                var form = await Request.ReadFormAsync();

                // Adds a photo to an existing log as a separate request. Both ids and a non-empty
                // file are required.
                if (!int.TryParse(form["DeviceDailyLogId"], out var logId))
                {
                    return BadRequest();
                }
                if (!int.TryParse(form["ReadingTypeId"], out var readingTypeId))
                {
                    return BadRequest();
                }
                var file = form.Files["File"];
                if (file == null || file.Length == 0)
                {
                    return BadRequest();
                }

                // readingTypeId is cast directly to the enum, so any integer that parses is passed
                // on as the reading type.
                var attachment = await UploadAttachmentFile(logId, (DeviceDailyLogReadingTypeEnum)readingTypeId, file);
                // Unlike in the insert actions, a failed upload is reported here. Null comes back
                // when no provider is configured, when the provider is not one of the three
                // handled, or when storage returns nothing.
                if (attachment == null)
                {
                    return BadRequest();
                }

                return Ok(new { DeviceDailyLogAttachmentId = attachment.DeviceDailyLogAttachmentId });
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [Authorization(PermissionTypeEnum.ResolveVariance)]
        public async Task<IActionResult> ResolveVariance(ResolveVarianceModel model)
        {
            // A null from the service gives 400. Otherwise only the log id and its new status are
            // returned.
            var log = await ser.ResolveVariance(model, ClinicId, ClinicUserId);
            if (log == null)
            {
                return BadRequest();
            }
            return Ok(new { 
                DeviceDailyLogId = log.DeviceDailyLogId,
                StatusId = log.StatusId
            });
        }

        [HttpGet]
        [Route("get-attachment/{id}")]
        [Authorization(PermissionTypeEnum.FileAccess)]
        public async Task<IActionResult> GetAttachment(int id)
        {
            // The lookup is scoped by ClinicId and ClinicUserId, and a null result gives 400
            // before any storage access.
            var result = await ser.GetAttachmentById(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            DraleTecCommonHelper.DraleTecFile.Models.FileDownloadResult fileDownloadResult = null;
            // Each branch needs both a matching provider and a non-empty BackupPath. An attachment
            // with another provider or no BackupPath leaves the result null and returns 400. The
            // DeviceDailyLogId, not the attachment id, is passed as the data id, matching the
            // DataId used on upload.
            if (result.FileStorageProviderId == FileStorageProviderEnum.Azure && !string.IsNullOrEmpty(result.BackupPath))
            {
                fileDownloadResult = await azureService.DownloadFromAzure(result.DeviceDailyLogId, result.BackupPath, partType, ClinicId);
            }
            else if (result.FileStorageProviderId == FileStorageProviderEnum.AmazonWebServices && !string.IsNullOrEmpty(result.BackupPath))
            {
                fileDownloadResult = await awsService.DownloadAWSFile(result.DeviceDailyLogId, result.BackupPath, partType, ClinicId);
            }
            else if (result.FileStorageProviderId == FileStorageProviderEnum.GoogleDrive && !string.IsNullOrEmpty(result.BackupPath))
            {
                fileDownloadResult = await googleDriveService.DownloadFromGoogleDrive(result.DeviceDailyLogId, result.BackupPath, partType, ClinicId);
            }
            if (fileDownloadResult == null)
            {
                return BadRequest();
            }
            // File() wraps the stream in a FileStreamResult, which disposes the stream after the
            // response is written.
            return File(fileDownloadResult.Stream, fileDownloadResult.ContentType, fileDownloadResult.FileDownloadName);
        }

        [HttpGet]
        [Route("get-attachment-url/{id}")]
        [Authorization(PermissionTypeEnum.FileAccess)]
        public async Task<IActionResult> GetAttachmentUrl(int id)
        {
            var result = await ser.GetAttachmentById(id, ClinicId, ClinicUserId);
            if (result == null)
            {
                return BadRequest();
            }
            // The storage services' URL methods take a patient file model, so the log id travels
            // in its PatientId field. This is the same id that was used as DataId on upload.
            HealthyPlusCore.Models.PatientSection.PatientFileViewModel patientFileViewModel = new HealthyPlusCore.Models.PatientSection.PatientFileViewModel()
            {
                BackupPath = result.BackupPath,
                PatientId = result.DeviceDailyLogId,
                FileStorageProviderId = result.FileStorageProviderId
            };
            string url = null;
            if (result.FileStorageProviderId == FileStorageProviderEnum.Azure && !string.IsNullOrEmpty(result.BackupPath))
            {
                url = await azureService.GetURLByFileID(patientFileViewModel, Request, partType, ClinicId);
            }
            else if (result.FileStorageProviderId == FileStorageProviderEnum.AmazonWebServices && !string.IsNullOrEmpty(result.BackupPath))
            {
                url = await awsService.GetURLByFileID(patientFileViewModel, Request, partType, ClinicId);
            }
            else if (result.FileStorageProviderId == FileStorageProviderEnum.GoogleDrive && !string.IsNullOrEmpty(result.BackupPath))
            {
                url = await googleDriveService.GetURLByFileID(patientFileViewModel, Request, partType, ClinicId);
            }
            // This follows the download's fallthrough: an unhandled provider or an empty
            // BackupPath leaves url null and gives 400.
            if (url == null)
            {
                return BadRequest();
            }
            return Ok(url);
        }

        private async Task<DeviceDailyLogAttachment> UploadAttachmentFile(int deviceDailyLogId, DeviceDailyLogReadingTypeEnum readingType, IFormFile file)
        {
            // The provider is read from the clinic's general configuration at upload time. With no
            // configuration or no StorageProvider set, nothing is uploaded and null is returned.
            var generalConfig = commonService.ClinicConfigSync<HealthyPlusCore.Models.ClinicSection.ClinicConfig.GeneralConfig>(ClinicId, ClinicConfigTypeEnum.General);
            if (generalConfig == null || !generalConfig.StorageProvider.HasValue)
            {
                return null;
            }

            // The using block encloses both the upload and the AddAttachment call, so the form
            // stream stays open until the storage service has finished reading it.
            using (var stream = file.OpenReadStream())
            {
                DraleTecCommonHelper.DraleTecFile.Models.DTOUploadFile uploadFile = new DraleTecCommonHelper.DraleTecFile.Models.DTOUploadFile
                {
                    DataId = deviceDailyLogId,
                    FileStream = stream,
                    OriginalFileName = file.FileName
                };
                DraleTecCommonHelper.DraleTecFile.Models.FileData result = null;

                if (generalConfig.StorageProvider == FileStorageProviderEnum.Azure)
                {
                    result = await azureService.UploadToAzure(uploadFile, partType, ClinicId);
                }
                else if (generalConfig.StorageProvider == FileStorageProviderEnum.AmazonWebServices)
                {
                    result = await awsService.AWSUploadFile(uploadFile, partType, ClinicId);
                }
                else if (generalConfig.StorageProvider == FileStorageProviderEnum.GoogleDrive)
                {
                    result = await googleDriveService.UploadToGoogleDrive(uploadFile, partType, ClinicId);
                }

                // A provider value outside the three handled ones leaves result null, as does a
                // failed upload. In either case no attachment record is written.
                if (result == null)
                {
                    return null;
                }
                // The record stores Path, BackupPath and the provider used. Later reads therefore
                // go to the same provider even if the clinic's configuration changes.
                return await ser.AddAttachment(deviceDailyLogId, readingType, result.Path, result.BackupPath, (FileStorageProviderEnum)generalConfig.StorageProvider,
                    file.FileName, file.Length, ClinicId, ClinicUserId);
            }
        }
    }
}
