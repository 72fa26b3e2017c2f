/*
 * Serves report exports for an authenticated user in three steps: start an export, poll its
 * status, then download the finished file. Every method first loads the report through the user's
 * asset roles and rejects it unless it can be exported. It then picks a Power BI client by report
 * type and talks to the export API through the wrapper. The methods record progress as inserts
 * into one export-history procedure: started, completed, failed, downloaded. A downloaded file is
 * also copied to blob storage, whose settings are read once in the constructor and shared by every
 * download.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.IdentityModel.Tokens;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Repository
{
    public class ExportRepository : IExportRepository
    {
        /// <summary>
        /// Supplies Power BI clients; the methods choose the no-argument overload for paginated
        /// reports and the profile-specific overload otherwise.
        /// </summary>
        private readonly ITokenManager _tokenManager;
        /// <summary>
        /// Runs the export-history stored procedure for every status row these methods record.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure;
        /// <summary>
        /// Blob settings are fixed at construction and handed unchanged to each upload in
        /// GetExportedReport.
        /// </summary>
        private string storageAccountName;
        private string containerName;
        private string storageAccountUrl;
        /// <summary>
        /// Wraps the Power BI export calls (start, status, file) so they go through an injected
        /// interface rather than the client directly.
        /// </summary>
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;
        private readonly IBlobStorage _blobStorage;

        public ExportRepository(ITokenManager tokenManager, IExecuteProcedure executeProcedure, IConfiguration configuration, IPowerBIClientWrapper powerBIClientWrapper, IBlobStorage blobStorage)
        {
            _tokenManager = tokenManager;
            _executeProcedure = executeProcedure;
            // Two lookups: the value under AzureBlob:StorageAccountName is itself used as a
            // configuration key, and the account name is whatever that second key holds.
            storageAccountName = configuration[configuration["AzureBlob:StorageAccountName"]];
            containerName = configuration["AzureBlob:ContainerName"];
            storageAccountUrl = configuration["AzureBlob:BlobUrl"];
            _powerBIClientWrapper = powerBIClientWrapper;
            _blobStorage = blobStorage;
        }

        /// <summary>
        /// To get the status of the export operation
        /// </summary>
        /// <returns>Returns the export status</returns>
        public async Task<ExportStatus> GetStatus(IUserDetails userDetails, ExportStatusRequestParams request)
        {
            try
            {
                // The report is resolved through the user's roles, so a report the user has no
                // role on comes back null and is refused like one without export rights.
                var report = await userDetails.AssetWithRole(request.ReportId);
                if (report == null || (report != null && !report.CanExport))
                {
                    // 405 MethodNotAllowed is kept by the catch below, because it is already an
                    // HttpRequestException.
                    throw new HttpRequestException(MessageConstants.INSUFFICIENT_ACCESS, null, HttpStatusCode.MethodNotAllowed);
                }
                // The tenant record supplies both the workspace id used for the export calls and
                // the service principal profile for non-paginated clients.
                TenantModel tenantDetails = await userDetails.GetTenantAndServicePrincipalProfile(report.TenantId);

                PowerBIClient pbiClient;
                // Paginated reports use the client from the parameterless call; every other type
                // uses the tenant's service principal profile.
                if (report.ReportType == MessageConstants.PAGINATED_REPORT)
                {
                    pbiClient = await _tokenManager.GetPowerBIClient();
                }
                else
                {
                    pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);
                }
                // The tenant's TenantId is used as the Power BI workspace (group) id.
                var workspaceID = tenantDetails.TenantId;
                var reportID = request.ReportId;
                var export = await _powerBIClientWrapper.GetExportToFileStatusInGroupAsync(pbiClient, workspaceID, reportID, request.ExportId);
                // A history row is written only for Succeeded; running or failed states are
                // returned without touching the database. Every poll that sees Succeeded inserts
                // another COMPLETED row.
                if (export.Status == ExportState.Succeeded)
                {
                    Dictionary<string, object> param = new Dictionary<string, object>() {
                        {SQLConstants.EXPORT_ID, request.ExportId },
                        {SQLConstants.REPORT_ID, reportID },
                        {SQLConstants.TENANT_ID, workspaceID },
                        {SQLConstants.REPORT_NAME, export.ReportName },
                        {SQLConstants.EXPORT_FORMAT, export.ResourceFileExtension.Substring(1) },
                        {SQLConstants.EXPORT_RESULT, MessageConstants.COMPLETED },
                        {SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
                    };
                    int result = await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.EXPORT_HISTORY_SP);
                }

                // A JSON round trip copies the Power BI Export into ExportStatus, matching
                // properties by their serialized names.
                string tempStr = JsonConvert.SerializeObject(export);
                ExportStatus exportStatus = JsonConvert.DeserializeObject<ExportStatus>(tempStr);
                // Status is overwritten with the enum name, for example "Succeeded", so the string
                // does not depend on how the enum was serialized.
                exportStatus.Status = export.Status.ToString();
                return exportStatus;
            }
            catch (Exception ex)
            {
                // Any failure becomes an HttpRequestException with the original message. The
                // status code is reused when the source was an HttpRequestException with a code;
                // otherwise it is 400.
                throw new HttpRequestException(ex.Message, null, (ex as HttpRequestException)?.StatusCode ?? HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// To download the file
        /// </summary>
        /// <returns>Returns the export report file format as memory stream</returns>
        public async Task<MemoryStream> GetExportedReport(IUserDetails userDetails, ExportStatusRequestParams request)
        {
            try
            {
                AssetInfo report = await userDetails.AssetWithRole(request.ReportId);
                if (report == null || (report != null && !report.CanExport))
                {
                    throw new HttpRequestException(MessageConstants.INSUFFICIENT_ACCESS, null, HttpStatusCode.MethodNotAllowed);
                }
                TenantModel tenantDetails = await userDetails.GetTenantAndServicePrincipalProfile(report.TenantId);
                PowerBIClient pbiClient;
                if (report.ReportType == MessageConstants.PAGINATED_REPORT)
                {
                    pbiClient = await _tokenManager.GetPowerBIClient();
                }
                else
                {
                    pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);
                }
                var workspaceID = tenantDetails.TenantId;
                var reportID = request.ReportId;
                // The status is checked again rather than trusted from the caller, so a download
                // is attempted only for an export that has actually succeeded.
                var exportStatus = await _powerBIClientWrapper.GetExportToFileStatusInGroupAsync(pbiClient, workspaceID, reportID, request.ExportId);
                // A failed export is logged as FAILED before the 500 is thrown, so the history
                // reflects the failure even though no file is returned.
                if (exportStatus.Status == ExportState.Failed)
                {
                    Dictionary<string, object> param = new Dictionary<string, object>() {
                        {SQLConstants.EXPORT_ID, request.ExportId },
                        {SQLConstants.REPORT_ID, reportID},
                        {SQLConstants.TENANT_ID, workspaceID},
                        {SQLConstants.REPORT_NAME, exportStatus.ReportName},
                        {SQLConstants.EXPORT_FORMAT, exportStatus.ResourceFileExtension.Substring(1)},
                        {SQLConstants.EXPORT_RESULT, MessageConstants.FAILED },
                        {SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
                    };
                    int result = await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.EXPORT_HISTORY_SP);
                    throw new HttpRequestException(MessageConstants.DOWNLOAD_FAILED, null, HttpStatusCode.InternalServerError);
                }
                // Any other state, such as still running, also gives a 500 but writes no history
                // row.
                if (exportStatus.Status != ExportState.Succeeded)
                {
                    throw new HttpRequestException(MessageConstants.EXPORT_STATUS, null, HttpStatusCode.InternalServerError);
                }
                // The source stream is disposed when the method ends, after its bytes have been
                // copied into the MemoryStream below.
                using var export = await _powerBIClientWrapper.GetFileOfExportToFileInGroupAsync(pbiClient, workspaceID, reportID, request.ExportId);
                MemoryStream exportStream = new MemoryStream();
                export.CopyTo(exportStream);
                // The copy leaves the position at the end, so it is rewound to let the upload read
                // the whole file.
                exportStream.Position = 0;
                string blobURL = await _blobStorage.UploadToBlobAsync(new BlobDetails()
                {
                    StorageAccountName = storageAccountName,
                    ContainerName = containerName,
                    StorageAccountUrl = storageAccountUrl
                }, exportStatus, exportStream);
                Dictionary<string, object> parameters = new Dictionary<string, object>() {
                    {SQLConstants.EXPORT_ID, request.ExportId },
                    {SQLConstants.REPORT_ID, reportID},
                    {SQLConstants.TENANT_ID, workspaceID},
                    {SQLConstants.REPORT_NAME, exportStatus.ReportName},
                    {SQLConstants.EXPORT_FORMAT, exportStatus.ResourceFileExtension.Substring(1)},
                    {SQLConstants.EXPORT_RESULT, MessageConstants.DOWNLOADED },
                    {SQLConstants.BLOB_URL, blobURL },
                    {SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
                };
                int rowCount = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.EXPORT_HISTORY_SP);
                // Rewound again so the caller reads the file from its first byte, whatever
                // position the upload left it at. The caller owns the returned stream.
                exportStream.Position = 0;
                return exportStream;
            }
            catch (Exception ex)
            {
                // Same wrapping as in GetStatus: an existing HTTP status code is kept, otherwise
                // 400.
                throw new HttpRequestException(ex.Message, null, (ex as HttpRequestException)?.StatusCode ?? HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// To trigger the export activity and recieve export Id
        /// </summary>
        /// <returns>Returns export Id</returns>
        public async Task<Export> GetExportID(IUserDetails userDetails, ExportReportConfiguration request, string username)
        {
            try
            {
                string mimeType;
                PowerBIClient pbiClient;

                // Matching is case-sensitive, and any unlisted or null ExportType falls back to
                // PDF. For example, "CSV" exports as PDF while "csv" exports as CSV.
                FileFormat exportFileFormat = request.ExportType switch
                {
                    "pdf" => FileFormat.PDF,
                    "pptx" => FileFormat.PPTX,
                    "xlsx" => FileFormat.XLSX,
                    "csv" => FileFormat.CSV,
                    "png" => FileFormat.PNG,
                    _ => FileFormat.PDF
                };
                switch (request.ExportType)
                {
                    case "pdf":
                        mimeType = MimeType.PDF;
                        break;
                    case "pptx":
                        mimeType = MimeType.PPTX;
                        break;
                    case "xlsx":
                        mimeType = MimeType.XLSX;
                        break;
                    case "csv":
                        mimeType = MimeType.CSV;
                        break;
                    case "png":
                        mimeType = MimeType.PNG;
                        break;
                    default:
                        mimeType = MimeType.PDF;
                        break;
                }
                Guid reportID = request.ReportId;
                // The report is looked up before the access check so that its dataset can be
                // loaded for role merging further down.
                var report = await userDetails.AssetWithRole(request.ReportId);
                AssetInfo dataset = new AssetInfo();
                if (report != null)
                {
                    // Only Report assets with a DatasetId get their dataset fetched, again through
                    // the user's roles. Otherwise dataset stays an empty AssetInfo, and its roles
                    // are handled by the null check later.
                    if (report.AssetType == AssetType.Report.ToString() && report.DatasetId != null)
                    {
                        dataset = await userDetails.AssetWithRole((Guid)report.DatasetId);
                    }
                }
                if (report == null || (report != null && !report.CanExport))
                {
                    throw new HttpRequestException(MessageConstants.INSUFFICIENT_ACCESS, null, HttpStatusCode.MethodNotAllowed);
                }
                TenantModel tenantDetails = await userDetails.GetTenantAndServicePrincipalProfile(report.TenantId);
                // Client choice follows the stored ReportType, while the request path below
                // follows request.IsPaginated.
                if (report.ReportType == MessageConstants.PAGINATED_REPORT)
                {
                    pbiClient = await _tokenManager.GetPowerBIClient();
                }
                else
                {
                    pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);
                }
                var workspaceID = tenantDetails.TenantId;
                Export exportResponse = new Export();
                // The paginated path sends only the format with an empty paginated configuration,
                // so filters, pages, roles and bookmarks from the request are not applied.
                if (request.IsPaginated)
                {
                    var exportRequestPaginated = new ExportReportRequest
                    {
                        Format = exportFileFormat,
                        PaginatedReportConfiguration = new PaginatedReportExportConfiguration(),
                    };

                    if (report == null)
                    {
                        throw new HttpRequestException(MessageConstants.USER_ASSET_NOT_FOUND, null, HttpStatusCode.BadRequest);
                    }
                    exportResponse = await _powerBIClientWrapper.ExportToFileInGroupAsync(pbiClient, workspaceID, reportID, exportRequestPaginated);
                    if (exportResponse != null)
                    {
                        // The history row is written only when the API returned an export, because
                        // its Id becomes the export id used later for status and download.
                        Dictionary<string, object> paramPaginated = new Dictionary<string, object>() {
                            {SQLConstants.EXPORT_ID, exportResponse.Id },
                            {SQLConstants.REPORT_ID, reportID},
                            {SQLConstants.TENANT_ID, workspaceID},
                            {SQLConstants.ASSET_TYPE, MessageConstants.PAGINATED_REPORT},
                            {SQLConstants.REPORT_NAME, report.AssetName},
                            {SQLConstants.EXPORT_FORMAT, request.ExportType},
                            {SQLConstants.EXPORT_RESULT, MessageConstants.STARTED },
                            {SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
                        };
                        int resultPaginated = await _executeProcedure.ExecuteWriteProcedure(paramPaginated, SQLConstants.EXPORT_HISTORY_SP);
                    }
                    // Returned even when null, in which case no history row was written.
                    return exportResponse;
                }
                if (report == null)
                {
                    throw new HttpRequestException(MessageConstants.USER_ASSET_NOT_FOUND, null, HttpStatusCode.BadRequest);
                }
                var exportRequest = new ExportReportRequest
                {
                    Format = exportFileFormat,
                    PowerBIReportConfiguration = new PowerBIReportExportConfiguration(null, report.BindedDatasetId)
                };
                if (!string.IsNullOrWhiteSpace(request.Filter))
                {
                    // Each semicolon-separated segment becomes one report-level filter. For
                    // example, "A;B" gives two filters, and a trailing ";" adds an empty third
                    // segment.
                    string[] filterArray = request.Filter.Split(";");
                    exportRequest.PowerBIReportConfiguration.ReportLevelFilters = new List<ExportFilter>();
                    foreach (string filter in filterArray)
                    {
                        exportRequest.PowerBIReportConfiguration.ReportLevelFilters.Add(new ExportFilter(filter));
                    }
                }
                if (!string.IsNullOrWhiteSpace(request.PageName))
                {
                    // Only one page is exported, and a visual name is applied to it only when a
                    // page name is given.
                    exportRequest.PowerBIReportConfiguration.Pages = new List<ExportReportPage>()
                    {
                        new ExportReportPage
                        {
                            PageName = request.PageName
                        }
                    };
                    if (!string.IsNullOrEmpty(request.VisualName))
                    {
                        exportRequest.PowerBIReportConfiguration.Pages[0].VisualName = request.VisualName;
                    }
                }

                // Row-level security roles are gathered from the dataset first, then from the
                // report. Blank entries are skipped and duplicates are kept.
                var datasetRlsRole = dataset?.RlsRole;
                var concatenatedArray = new List<string>();

                if (datasetRlsRole != null && datasetRlsRole.Length > 0)
                {
                    foreach (var item in datasetRlsRole)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            concatenatedArray.Add(item);
                        }
                    }
                }
                // Unlike the dataset's roles, report.RlsRole is enumerated without a null check,
                // so a null value throws here and surfaces as a 400.
                foreach (var item in report.RlsRole)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        concatenatedArray.Add(item);
                    }
                }


                // An effective identity is sent only when at least one role was found, so an
                // export without roles carries no identity.
                if (report != null && concatenatedArray.Count > 0)
                {
                    // The identity uses the caller-supplied username and a single dataset entry
                    // built from report.DatasetId. A null DatasetId turns into an empty string
                    // through Nullable ToString.
                    var identity = new EffectiveIdentity(username, datasets: new List<Guid?> { report.DatasetId }.Select(datasetId => datasetId.ToString()).ToList(), roles: concatenatedArray);
                    exportRequest.PowerBIReportConfiguration.Identities = new List<EffectiveIdentity>();
                    if (identity != null)
                    {
                        exportRequest.PowerBIReportConfiguration.Identities.Add(identity);
                    }
                }
                // A bookmark state, when given, becomes the default bookmark applied to the
                // exported report.
                if (!string.IsNullOrWhiteSpace(request.BookmarkState))
                {
                    exportRequest.PowerBIReportConfiguration.DefaultBookmark = new PageBookmark
                    {
                        State = request.BookmarkState,
                    };
                }

                exportResponse = await _powerBIClientWrapper.ExportToFileInGroupAsync(pbiClient, workspaceID, reportID, exportRequest);
                if (exportResponse != null)
                {
                    // The recorded asset type prefers visual over page over whole report. For
                    // example, PageName "p1" with VisualName "v1" is logged as EXPORT_VISUAL.
                    var assetTypeName = !string.IsNullOrWhiteSpace(request.VisualName) ? MessageConstants.EXPORT_VISUAL : (!string.IsNullOrWhiteSpace(request.PageName) ? MessageConstants.EXPORT_PAGE : MessageConstants.POWER_BI_REPORT);
                    Dictionary<string, object> param = new Dictionary<string, object>() {
                        {SQLConstants.EXPORT_ID, exportResponse.Id },
                        {SQLConstants.REPORT_ID, reportID},
                        {SQLConstants.TENANT_ID, workspaceID},
                        {SQLConstants.ASSET_TYPE, assetTypeName },
                        {SQLConstants.REPORT_NAME, report.AssetName},
                        {SQLConstants.PAGE_NAME, (request.PageName.IsNullOrEmpty() ? null : request.PageName)},
                        {SQLConstants.VISUAL_NAME, request.VisualName.IsNullOrEmpty() ? null : request.VisualName},
                        {SQLConstants.EXPORT_FORMAT, request.ExportType},
                        {SQLConstants.EXPORT_RESULT, MessageConstants.STARTED },
                        {SQLConstants.BOOKMARK_STATE, request.BookmarkState.IsNullOrEmpty() ? null : request.BookmarkState},
                        {SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
                    };
                    int result = await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.EXPORT_HISTORY_SP);
                }

                return exportResponse;
            }
            catch (Exception ex)
            {
                // Same wrapping as the other methods: an existing HTTP status code is kept,
                // otherwise 400.
                throw new HttpRequestException(ex.Message, null, (ex as HttpRequestException)?.StatusCode ?? HttpStatusCode.BadRequest);
            }
        }

    }
}
