/*
 * Runs report exports through the Power BI client. GetExportID starts an export job and returns
 * its ID, and GetStatus polls that job. GetExportedReport downloads the finished file, copies it
 * to Azure Blob Storage and returns it as a stream. Each call resolves the tenant's workspace and
 * a Power BI client, using the plain client for paginated reports and a service-principal-profile
 * client otherwise. Progress goes to an export history table through LogExportHistory. The three
 * export methods rewrap failures as HttpRequestException so callers get one exception type
 * carrying a status code.
 */
using TELTARO.BIHub.EmailService.Constants;
using TELTARO.BIHub.EmailService.Interface;
using TELTARO.BIHub.EmailService.Models;
using TELTARO.BIHub.EmailService.Services;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure;
using System.Net.Http;

namespace TELTARO.BIHub.EmailService.Repository
{
    public class ExportRepository : IExportRepository
    {
        /// <summary>
        /// Built in the constructor from the same logger, configuration and key vault, not
        /// injected.
        /// </summary>
        private readonly ITokenManager _tokenManager;
        private readonly IExecuteProcedure _executeProcedure;
        /// <summary>
        /// Joined with storageAccountUrl and containerName to form the blob container address in
        /// GetExportedReport.
        /// </summary>
        string storageAccountName;
        string containerName;
        Keyvault _keyvault;
        string storageAccountUrl;
        ILogger _logger;


        #region CONSTRUCTOR 
        /// <summary>
        /// The storage account name comes from the key vault, while the container name and URL
        /// suffix come from the AzureBlob configuration section.
        /// </summary>
        public ExportRepository(ILogger logger, IConfiguration configuration, Keyvault keyvault){
            _keyvault = keyvault;
            _tokenManager = new TokenManager(logger, configuration, keyvault);
            _executeProcedure = new ExecuteProcedure(keyvault);
            storageAccountName = _keyvault.AccountStorageName;
            containerName = configuration["AzureBlob:ContainerName"];
            storageAccountUrl = configuration["AzureBlob:BlobUrl"];
            _logger = logger;
        }
        #endregion

        #region METHODS 

        /// <summary>
        /// Reads the export job's state for a report the caller may export. Only a Succeeded state
        /// writes a history row, and each poll that sees Succeeded writes another one.
        /// </summary>
        public async Task<ExportStatus> GetStatus(IUserDetails userDetails, AssetInfo report, ExportStatusRequestParams request)
        {
            try{
                // A missing asset or one without export rights yields 405. The catch below keeps
                // that code when it rewraps the exception.
                if (report == null || (report != null && !report.CanExport)){
                    throw new HttpRequestException(MessageConstants.INSUFFICIENT_ACCESS, null, HttpStatusCode.MethodNotAllowed);
                }

                TenantModel tenantDetails = await userDetails.GetTenantAndServicePrincipalProfile(report.TenantId);

                // Paginated reports use the default client, and other reports use the tenant's
                // service principal profile. GetExportID chooses the same way, so the job is
                // polled under the identity that created it.
                PowerBIClient pbiClient = report.ReportType == MessageConstants.PAGINATED_REPORT ? await _tokenManager.GetPowerBIClient() : await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);

                // The tenant's own ID serves as the Power BI workspace ID in all three export
                // methods.
                Guid workspaceID = tenantDetails.TenantId;
                Guid reportID = request.ReportId;
                var exportStatus = pbiClient.Reports.GetExportToFileStatusInGroup(workspaceID, reportID, request.ExportId);

                if(exportStatus.Status == ExportState.Succeeded){
                    // Substring(1) drops the leading dot from the extension, so ".pdf" is stored
                    // as "pdf".
                    ExportHistory exportHistory = new(){ExportId = request.ExportId, ReportId = reportID, ExportStatus = MessageConstants.COMPLETED, ExportType = exportStatus.ResourceFileExtension.Substring(1), ReportName = exportStatus.ReportName, WorkspaceId = workspaceID};
                    await LogExportHistory(exportHistory);
                }

                // Serializing and deserializing copies the SDK object's matching properties into
                // the local model.
                ExportStatus exportStatusResult = JsonConvert.DeserializeObject<ExportStatus>(JsonConvert.SerializeObject(exportStatus));
                exportStatusResult.Status = exportStatus.Status.ToString();
                return exportStatusResult;
            }catch (Exception e){
                // Any exception becomes an HttpRequestException. An existing status code is kept,
                // and anything else becomes 400, so the caller sees one exception type.
                throw new HttpRequestException(e.Message, null, (e as HttpRequestException)?.StatusCode ?? HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Fetches a finished export, stores a copy in blob storage, logs the download and returns
        /// the file at position 0. The caller owns and disposes the returned MemoryStream.
        /// </summary>
        public async Task<MemoryStream> GetExportedReport(IUserDetails userDetails, AssetInfo report, ExportStatusRequestParams request)
        {
            try{
                if (report == null || (report != null && !report.CanExport)){
                    throw new HttpRequestException(MessageConstants.INSUFFICIENT_ACCESS, null, HttpStatusCode.MethodNotAllowed);
                }

                TenantModel tenantDetails = await userDetails.GetTenantAndServicePrincipalProfile(report.TenantId);

                PowerBIClient pbiClient = report.ReportType == MessageConstants.PAGINATED_REPORT ? await _tokenManager.GetPowerBIClient() : await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);

                var workspaceID = tenantDetails.TenantId;
                var reportID = request.ReportId;
                 
                var exportStatus = pbiClient.Reports.GetExportToFileStatusInGroup(workspaceID, reportID, request.ExportId);

                // On a failed job, a FAILED history row is written through LogExportHistory. The
                // failure is then also written straight through the stored procedure before a 500
                // is thrown.
                if (exportStatus.Status == ExportState.Failed)
                {
                    ExportHistory exportHistory = new(){ExportId = request.ExportId, ReportId = reportID, ExportStatus = MessageConstants.FAILED, ExportType = exportStatus.ResourceFileExtension.Substring(1), ReportName = exportStatus.ReportName, WorkspaceId = workspaceID};
                    await LogExportHistory(exportHistory);
                    Dictionary<string,object> sqlParams = new(){{ SQLConstants.EXPORT_ID,request.ExportId},{ SQLConstants.REPORT_ID,reportID},{ SQLConstants.TENANT_ID,workspaceID},{ SQLConstants.REPORT_NAME,exportStatus.ReportName},{ SQLConstants.EXPORT_FORMAT,exportStatus.ResourceFileExtension.Substring(1)},{ SQLConstants.EXPORT_RESULT,MessageConstants.FAILED},{ SQLConstants.STATEMENT_TYPE,SQLConstants.INSERT} };
                    await _executeProcedure.ExecuteWriteProcedure(sqlParams, SQLConstants.EXPORT_HISTORY_SP);
                    throw new HttpRequestException(MessageConstants.DOWNLOAD_FAILED, null, HttpStatusCode.InternalServerError);
                }
                // Any state still in progress gives 500, so callers should poll GetStatus until it
                // reports Succeeded before downloading.
                if (exportStatus.Status != ExportState.Succeeded)
                {
                    throw new HttpRequestException(MessageConstants.EXPORT_STATUS, null, HttpStatusCode.InternalServerError);
                }

                using Stream exportedStream = pbiClient.Reports.GetFileOfExportToFileInGroup(workspaceID,reportID, request.ExportId);                                
                MemoryStream exportStream = new MemoryStream();
                // The service stream is copied into memory so it can be read twice: once for the
                // blob upload and once by the caller.
                exportedStream.CopyTo(exportStream);
                // Rewound so the upload starts reading from the first byte.
                exportStream.Position = 0;
               
                BlobContainerClient blobContainerClient = new BlobContainerClient(new Uri($"https://{storageAccountName}{storageAccountUrl}/{containerName}"), new Azure.Identity.DefaultAzureCredential(false));
                

                DateTime currentDateTime = DateTime.Now;

                // The local timestamp makes repeated exports of one report get different blob
                // names.
                string fileName= exportStatus.ReportName + currentDateTime.ToString();  
                // Removes every character except letters, digits and underscores. For example,
                // "Sales Q1" becomes "SalesQ1", and the timestamp's separators and spaces vanish.
                fileName = new string(fileName.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
                // The extension is added after filtering so that its dot survives.
                fileName= fileName + exportStatus.ResourceFileExtension;

                BlobClient blobClient= blobContainerClient.GetBlobClient(fileName);
                
                string blobUploadResponse = null;
                // An upload failure does not stop the download. The error text is stored in the
                // history's BlobUrl field instead of the blob address.
                try
                {
                    // The true argument overwrites any blob that already has this name.
                    await blobClient.UploadAsync(exportStream, true);
                    blobUploadResponse= blobClient.Uri.ToString();
                }
                catch (RequestFailedException ex)
                {
                    blobUploadResponse = "Upload to Azure Blob Storage failed: " + ex.Message;
                    Console.WriteLine("Upload to Azure Blob Storage failed: " + ex.Message);
                }
                
                ExportHistory downloadHistory = new(){ExportId = request.ExportId, ReportId = reportID, ExportStatus = MessageConstants.DOWNLOADED, ExportType = exportStatus.ResourceFileExtension.Substring(1), ReportName = exportStatus.ReportName, WorkspaceId = workspaceID,BlobUrl = blobUploadResponse};
                await LogExportHistory(downloadHistory);
                _logger.LogInformation(MessageConstants.EXPORT_SUCCESS + request.ReportId.ToString() + $"\t[{DateTime.UtcNow}]");

                // The upload read the stream to its end, so it is rewound again before being
                // returned.
                exportStream.Position = 0;
                return exportStream;
            }catch (Exception e){
                throw new HttpRequestException(e.Message, null, (e as HttpRequestException)?.StatusCode ?? HttpStatusCode.BadRequest);
            }
        }
    
        /// <summary>
        /// Starts an export job and logs it as STARTED. The returned Export's Id is the ExportId
        /// that GetStatus and GetExportedReport later take.
        /// </summary>
        public async Task<Export> GetExportID(IUserDetails userDetails, AssetInfo report, AssetInfo? dataset, ExportReportConfiguration request, string username)
        {
            try{
                FileFormat fileFormat;
                // Unrecognised or null export types fall back to PDF. For example, "docx" exports
                // as PDF, but the history still records "docx".
                switch (request.ExportType){
                    case "pdf":
                        fileFormat = FileFormat.PDF;
                        break;
                    case "pptx":
                        fileFormat = FileFormat.PPTX;
                        break;
                    case "xlsx":
                        fileFormat = FileFormat.XLSX;
                        break;
                    case "csv":
                        fileFormat = FileFormat.CSV;
                        break;
                    case "png":
                        fileFormat = FileFormat.PNG;
                        break;
                    default:
                        fileFormat = FileFormat.PDF;
                        break;
                }

                TenantModel tenantDetails = await userDetails.GetTenantAndServicePrincipalProfile(report.TenantId);

                Guid workspaceID = tenantDetails.TenantId;

                PowerBIClient pbiClient;
                ExportReportRequest exportReportRequest;

                // Paginated exports send an empty paginated configuration, so page, visual,
                // bookmark and role settings are not applied to them.
                if (request.IsPaginated){
                    pbiClient = await _tokenManager.GetPowerBIClient();

                    exportReportRequest = new(){
                        Format = fileFormat,
                        PaginatedReportConfiguration = new PaginatedReportExportConfiguration(){},
                    };

                    Export export = await pbiClient.Reports.ExportToFileInGroupAsync(workspaceID, report.AssetId, exportReportRequest);

                    // The asset type is chosen in order: visual if a visual name is set, then page
                    // if a page name is set, otherwise the whole report.
                    ExportHistory exportHistory = new(){ExportId = export.Id, ReportId = report.AssetId, AssetType = !string.IsNullOrWhiteSpace(request.VisualName) ? MessageConstants.EXPORT_VISUAL : !string.IsNullOrWhiteSpace(request.PageName) ? MessageConstants.EXPORT_PAGE : MessageConstants.POWER_BI_REPORT, BookmarkState = request.BookmarkState, ExportStatus = MessageConstants.STARTED, ExportType = request.ExportType, PageName = request.PageName, ReportName = report.AssetName, VisualName = request.VisualName, WorkspaceId = workspaceID};
                    await LogExportHistory(exportHistory);
                    return export;
                }
                else{
                    pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);

                    exportReportRequest = new(){
                        Format = fileFormat,
                        PowerBIReportConfiguration = new PowerBIReportExportConfiguration(){},
                    };
                    // A visual name is used only together with a page name. A visual without a
                    // page exports the whole report.
                    if (!string.IsNullOrWhiteSpace(request.PageName)){
                        exportReportRequest.PowerBIReportConfiguration.Pages = new List<ExportReportPage>{
                    new ExportReportPage {
                    PageName = request.PageName}};
                        if (!string.IsNullOrEmpty(request.VisualName)){
                            exportReportRequest.PowerBIReportConfiguration.Pages[0].VisualName = request.VisualName;
                        }
                    }

                    // Dataset roles come first, then the report's roles. Blank entries are dropped
                    // and duplicates are kept, so roles ["A"] and ["A", " "] give ["A", "A"].
                    string[] rlsRole = dataset?.RlsRole;

                    List<string> roles = new List<string>();

                    if (rlsRole != null && rlsRole.Length> 0){
                         foreach (var role in rlsRole){
                            if (!string.IsNullOrWhiteSpace(role)){
                                roles.Add(role);
                            }
                        }
                    }

                    foreach (var role in report.RlsRole ?? Array.Empty<string>()){
                        if (!string.IsNullOrWhiteSpace(role)){
                            roles.Add(role);
                        }
                    }
                    // An effective identity is sent only when at least one role remains. Without
                    // roles, the request carries no identity.
                    if (report != null && roles.Count > 0){
                        var datasets = new List<Guid?> 
                        { 
                            report.DatasetId 
                        };
               
                        // The identity names the caller, the report's single dataset and the
                        // merged roles. A null DatasetId turns into an empty string here.
                        var reportIdentity = new EffectiveIdentity(username,null,datasets.Select(datasetId => datasetId.ToString()).ToList(), roles,null);
                    
                        exportReportRequest.PowerBIReportConfiguration.Identities = new List<EffectiveIdentity>();
                        exportReportRequest.PowerBIReportConfiguration.Identities.Add(reportIdentity);
                    }
                    // The bookmark state is passed as the default bookmark, so the export reflects
                    // that saved view.
                    if (!string.IsNullOrWhiteSpace(request.BookmarkState)){
                        exportReportRequest.PowerBIReportConfiguration.DefaultBookmark = new PageBookmark{
                        State = request.BookmarkState};
                    }

                    Export export = await pbiClient.Reports.ExportToFileInGroupAsync(workspaceID, report.AssetId, exportReportRequest);

                    ExportHistory exportHistory = new(){ExportId = export.Id, ReportId = report.AssetId, AssetType = !string.IsNullOrWhiteSpace(request.VisualName) ? MessageConstants.EXPORT_VISUAL : !string.IsNullOrWhiteSpace(request.PageName) ? MessageConstants.EXPORT_PAGE : MessageConstants.POWER_BI_REPORT, BookmarkState = request.BookmarkState, ExportStatus = MessageConstants.STARTED, ExportType = request.ExportType, PageName = request.PageName, ReportName = report.AssetName, VisualName = request.VisualName, WorkspaceId = workspaceID};
                    await LogExportHistory(exportHistory);
                    return export;
                }
            }
            catch (Exception e){
                // Rewraps exactly as GetStatus does: an existing HttpRequestException status is
                // kept, and anything else becomes 400.
                throw new HttpRequestException(e.Message, null, (e as HttpRequestException)?.StatusCode ?? HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Maps a history entry to stored-procedure parameters and returns the procedure's integer
        /// result. Empty optional strings are sent as null. Exceptions are not caught here, so they
        /// reach the calling method's catch block.
        /// </summary>
        public async Task<int> LogExportHistory(ExportHistory exportHistory)
        {
            Dictionary<string,object> sqlParams = new(){{ SQLConstants.EXPORT_ID,exportHistory.ExportId},{ SQLConstants.REPORT_ID,exportHistory.ReportId},{ SQLConstants.TENANT_ID,exportHistory.WorkspaceId},{ SQLConstants.ASSET_TYPE,exportHistory.AssetType.IsNullOrEmpty() ? null : exportHistory.AssetType},{ SQLConstants.REPORT_NAME,exportHistory.ReportName},{ SQLConstants.PAGE_NAME,exportHistory.PageName.IsNullOrEmpty() ? null : exportHistory.PageName},{ SQLConstants.VISUAL_NAME,exportHistory.VisualName.IsNullOrEmpty() ? null : exportHistory.VisualName},{ SQLConstants.EXPORT_FORMAT,exportHistory.ExportType},{ SQLConstants.EXPORT_RESULT,exportHistory.ExportStatus},{ SQLConstants.BOOKMARK_STATE,exportHistory.BookmarkState.IsNullOrEmpty() ? null : exportHistory.BookmarkState},{ SQLConstants.BLOB_URL, exportHistory.BlobUrl.IsNullOrEmpty() ? null : exportHistory.BlobUrl},{ SQLConstants.STATEMENT_TYPE,SQLConstants.INSERT} };
            return await _executeProcedure.ExecuteWriteProcedure(sqlParams, SQLConstants.EXPORT_HISTORY_SP);
        }
        #endregion
    }
}
