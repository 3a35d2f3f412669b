/*
 * Stores, lists, renames, downloads and deletes patient files whose content lives in Azure, AWS or
 * Google Drive, while the record itself lives in IPatientFileService. An upload reads the clinic's
 * General config to pick the provider, pushes the stream there, then saves a record holding the
 * returned Path, BackupPath and provider id. Later reads and deletes ignore the config and route
 * by the provider id stored on the record, using BackupPath as the key. So a record with no
 * provider or an empty BackupPath cannot be downloaded, linked or removed.
 */
using ClinicModel.PatientSection;
using ClinicServer.Middlewares;
using ClinicService.PatientSection;
using DraleTecCommonHelper;
using DraleTecCommonHelper.DraleTecFile.Models;
using DraleTecCommonHelper.DraleTecFile.Services;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Enums.Table;
using HealthyPlusCore.Models;
using HealthyPlusCore.Models.ClinicSection.ClinicConfig;
using HealthyPlusCore.Models.PatientSection;
using Microsoft.AspNetCore.Mvc;

namespace ClinicServer.Controllers.PatientSection
{
    public class PatientFileController : ApiBaseController
    {
        private IPatientFileService service;
        private IAwsService awsService;
        private IAzureService azureService;
        private IGoogleDriveService googleDriveService;
        /// <summary>
        /// Set to "patient" in the constructor and passed on every storage call, alongside the
        /// patient id and ClinicId.
        /// </summary>
        private readonly string partType;
        private IBaseCommonHelper commonService;
        public PatientFileController(IPatientFileService service, IAwsService awsService, IAzureService azureService, IGoogleDriveService googleDriveService, IBaseCommonHelper commonService)
        {
            this.service = service;
            this.awsService = awsService;
            this.azureService = azureService;
            this.googleDriveService = googleDriveService;
            this.commonService = commonService;
            partType = "patient";
        }

        [HttpGet, Route("{id}"), Authorization(PermissionTypeEnum.Download)]
        public async Task<IActionResult> GetById(int id)
        {
            // Stays null unless one of the three provider branches runs, so an unknown provider or
            // an empty BackupPath ends in 400.
            FileDownloadResult? file = null;
            var res = await service.GetById(id, ClinicId, ClinicUserId);
            if (res is null)
            {
                return BadRequest();
            }

            // Chooses the provider from the record, not from the current clinic config, so files
            // uploaded before a provider change can still be fetched.
            if (res.FileStorageProviderId.HasValue && !string.IsNullOrEmpty(res.BackupPath) && res.FileStorageProviderId.Value == FileStorageProviderEnum.Azure)
            {
                file = await azureService.DownloadFromAzure(res.PatientId, res.BackupPath, partType, ClinicId);
            }
            else if (res.FileStorageProviderId.HasValue && !string.IsNullOrEmpty(res.BackupPath) && res.FileStorageProviderId.Value == FileStorageProviderEnum.AWS)
            {
                file = await awsService.DownloadAWSFile(res.PatientId, res.BackupPath, partType, ClinicId);
            }
            else if (res.FileStorageProviderId.HasValue && !string.IsNullOrEmpty(res.BackupPath) && res.FileStorageProviderId.Value == FileStorageProviderEnum.GoogleDrive)
            {
                file = await googleDriveService.DownloadFromGoogleDrive(res.PatientId, res.BackupPath, partType, ClinicId);
            }

            if (file is null)
            {
                return BadRequest();
            }

            // Streams the provider's content back with the content type and download name that the
            // provider reported.
            return File(file.Stream, file.ContentType, file.FileDownloadName);
        }

        [HttpPost, Authorization(PermissionTypeEnum.View)]
        public async Task<IActionResult> Search(PatientFileSearchModel model)
        {
            var res = await service.Search(model, ClinicId, ClinicUserId);
            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpPost, Produces("application/json"), Authorization(PermissionTypeEnum.Add)]
        public async Task<IActionResult> Insert()
        {
            try
            {
                // The clinic's General config decides which provider receives new uploads. Without
                // a StorageProvider value, nothing is uploaded.
                var config = commonService.ClinicConfigSync<GeneralConfig>(ClinicId, ClinicConfigTypeEnum.General);

                if (config is null || !config.StorageProvider.HasValue)
                {
                    return BadRequest();
                }

                FileData? returnedFile = null;
                // The multipart form carries the File and PatientId fields, an optional
                // OperationRecordId and a Name field.
                var form = await Request.ReadFormAsync();
                var file = form.Files["File"];
                var patientId = Request.Form["PatientId"].ToString();
                var operationRecordId = Request.Form["OperationRecordId"].ToString();
                // A missing or zero-length file is rejected before any storage call.
                if (file == null || file.Length == 0)
                {
                    return BadRequest();
                }
                // PatientId must parse as an int, such as "42". An empty or non-numeric value
                // returns 400.
                if (!int.TryParse(patientId, out var parsedPatientId))
                {
                    return BadRequest();
                }
                int? parsedOperationId = null;
                // OperationRecordId is optional. Blank or whitespace leaves it null, "7" becomes
                // 7, and "x7" returns 400 rather than being dropped.
                if (!string.IsNullOrWhiteSpace(operationRecordId))
                {
                    if (int.TryParse(operationRecordId, out var tmp))
                        parsedOperationId = tmp;
                    else
                        return BadRequest();
                }

                // The using block disposes the upload stream only after both the provider call and
                // the record insert have finished.
                using (var stream = file.OpenReadStream())
                {
                    var originalFileName = file.FileName;
                    // DataId is the patient id that TryParse has already validated above.
                    var uploadedFile = new DTOUploadFile()
                    {
                        DataId = int.Parse(patientId),
                        FileStream = stream,
                        OriginalFileName = originalFileName,
                    };

                    if (config is not null && config.StorageProvider == FileStorageProviderEnum.Azure)
                    {
                        returnedFile = await azureService.UploadToAzure(uploadedFile, partType, ClinicId);
                    }

                    else if (config is not null && config.StorageProvider == FileStorageProviderEnum.AWS)
                    {
                        returnedFile = await awsService.AWSUploadFile(uploadedFile, partType, ClinicId);
                    }

                    else if (config is not null && config.StorageProvider == FileStorageProviderEnum.GoogleDrive)
                    {
                        returnedFile = await googleDriveService.UploadToGoogleDrive(uploadedFile, partType, ClinicId);
                    }

                    // A null result covers both a provider failure and a StorageProvider value
                    // that matches none of the three branches.
                    if (returnedFile is null)
                        return BadRequest(new HTTPResultData<string>("File upload to storage provider failed."));

                    // FileStorageProviderId records which provider was used, so later GetById,
                    // GetURL and Delete calls route to it. FileSize is the upload length in bytes.
                    var addModel = new PatientFileViewModel()
                    {
                        Path = returnedFile.Path,
                        Name = Request.Form["Name"].ToString(),
                        PatientId = int.Parse(patientId),
                        OperationRecordId = parsedOperationId,
                        BackupPath = returnedFile.BackupPath,
                        FileStorageProviderId = config.StorageProvider,
                        FileSize = file.Length
                    };

                    // The record is saved only after the upload returned a result, so no record
                    // points at content that never reached storage.
                    addModel = await service.Insert(addModel, ClinicId, ClinicUserId);
                    if (addModel == null)
                        return BadRequest(new HTTPResultData<string>("Failed to save patient file record."));

                    return Ok();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the upload path becomes 400, carrying the exception message
                // and, when present, the inner exception's message.
                return BadRequest(new HTTPResultData<string, string>(ex.Message, ex.InnerException?.Message));
            }
        }

        [HttpPut, ActionName("edit"), Authorization(PermissionTypeEnum.Edit)]
        public async Task<IActionResult> Edit(PatientFileViewModel model)
        {
            // Only existing records can be renamed, so a model without a PatientFileId is
            // rejected.
            if (!model.PatientFileId.HasValue)
                return BadRequest();

            var getRes = await service.GetById(model.PatientFileId.Value, ClinicId, ClinicUserId);
            if (getRes is null)
                return BadRequest();


            // Only Name is copied onto the stored record. Path, provider and any other fields sent
            // in the model are ignored.
            getRes.Name = model.Name;

            var res = await service.Edit(getRes, ClinicId, ClinicUserId);
            if (res is null)
            {
                return BadRequest();
            }

            return Ok(res);
        }

        [HttpDelete, ActionName("delete"), Route("{id}"), Authorization(PermissionTypeEnum.Delete)]
        public async Task<IActionResult> Delete(int id)
        {
            var deleteFile = false;

            var getRes = await service.GetById(id, ClinicId, ClinicUserId);
            if (getRes is null)
                return BadRequest();

            // The config must exist for the delete to continue, but its StorageProvider is then
            // overwritten with the record's own provider.
            var config = commonService.ClinicConfigSync<GeneralConfig>(ClinicId, ClinicConfigTypeEnum.General);

            if (config is null)
            {
                return BadRequest();
            }

            // Routes the delete to the provider the file was uploaded to, rather than the clinic's
            // current one.
            config.StorageProvider = getRes.FileStorageProviderId;
            if (config.StorageProvider == FileStorageProviderEnum.Azure && !string.IsNullOrEmpty(getRes.BackupPath))
            {
                deleteFile = await azureService.DeleteFile(getRes.PatientId, getRes.BackupPath, partType, ClinicId);
            }
            else if (config.StorageProvider == FileStorageProviderEnum.AWS && !string.IsNullOrEmpty(getRes.BackupPath))
            {
                deleteFile = await awsService.DeleteAWSFile(getRes.PatientId, getRes.BackupPath, partType, ClinicId);
            }
            else if (config.StorageProvider == FileStorageProviderEnum.GoogleDrive && !string.IsNullOrEmpty(getRes.BackupPath))
            {
                deleteFile = await googleDriveService.DeleteFile(getRes.PatientId, getRes.BackupPath, partType, ClinicId);
            }

            // Storage deletion comes first. A false result, including for a record with no
            // provider or an empty BackupPath, stops before the record is removed.
            if (!deleteFile)
            {
                return BadRequest();
            }

            // Reached only after the stored content has been deleted.
            var res = await service.Delete(id, ClinicId, ClinicUserId);

            if (!res)
            {
                return BadRequest();
            }

            return Ok();
        }

        [HttpGet, Route("get-url/{id}"), Authorization(PermissionTypeEnum.Download)]
        public async Task<IActionResult> GetURLByPatientFileId(int id)
        {
            string? url = null;
            var file = await service.GetById(id, ClinicId, ClinicUserId);

            // A record without a PatientFileId is treated the same as a missing one.
            if (file is null || !file.PatientFileId.HasValue)
            {
                return BadRequest();
            }

            // Each provider gets the whole record and the current request to build the URL. As in
            // GetById, routing uses the stored provider and needs a non-empty BackupPath.
            if (file.FileStorageProviderId.HasValue && !string.IsNullOrEmpty(file.BackupPath) && file.FileStorageProviderId.Value == FileStorageProviderEnum.Azure)
                url = await azureService.GetURLByFileID(file, Request, partType, ClinicId);
            else if (file.FileStorageProviderId.HasValue && !string.IsNullOrEmpty(file.BackupPath) && file.FileStorageProviderId.Value == FileStorageProviderEnum.AWS)
                url = await awsService.GetURLByFileID(file, Request, partType, ClinicId);
            else if (file.FileStorageProviderId.HasValue && !string.IsNullOrEmpty(file.BackupPath) && file.FileStorageProviderId.Value == FileStorageProviderEnum.GoogleDrive)
                url = await googleDriveService.GetURLByFileID(file, Request, partType, ClinicId);

            if (url is null)
                return BadRequest();

            return Ok(url);
        }
    }
}
