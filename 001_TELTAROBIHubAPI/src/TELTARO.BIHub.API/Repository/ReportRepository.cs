/*
 * Lists, clones, saves and deletes Power BI report assets, keeping Power BI and the database's
 * user-asset records in step. Each Power BI operation first resolves the tenant and its
 * service-principal profile through IUserDetails, then gets a client for that profile from the
 * token manager and calls the client wrapper. Database reads and writes go through stored
 * procedures, and saved or cloned reports are mapped to the caller under the "Owner" role.
 * HttpOperationException from Power BI is rethrown as HttpRequestException carrying Power BI's
 * status code. Clone and save delete a Power BI report when a later step throws
 * HttpRequestException, and delete runs its two steps inside a TransactionScope.
 */
using TELTARO.BIHub.API.Common;
using System;
using System.Collections.Generic;
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Interface;
using System.Net.Http;
using System.Net;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Rest;
using Newtonsoft.Json;
using System.Dynamic;
using Microsoft.IdentityModel.Tokens;
using System.Transactions;

namespace TELTARO.BIHub.API.Repository
{
    /// <summary>
    /// This class contains all the methods related to report in PowerBI.
    /// </summary>
    public class ReportRepository : IReportRepository
    {
        /// <summary>
        /// Gives the Power BI client for a service-principal profile id, used by every method
        /// except the two database reads.
        /// </summary>
        private readonly ITokenManager _tokenManager;
        /// <summary>
        /// Runs the stored procedures: read calls return a DataTable, write calls return a row
        /// count that the callers check.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure;
        /// <summary>
        /// Wraps the Power BI report calls (clone, get, get pages, delete), each taking the client
        /// and the workspace id from the tenant details.
        /// </summary>
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        /// <summary>
        /// Constructor to initialize the instances and resolve the dependencies.
        /// </summary>
        /// <param name="tokenManager">TokenManager to get PowerBI Access Token.</param>
        /// <param name="executeProcedure">Interface to execute stored procedures.</param>
        /// <param name="powerBIClientWrapper">Interface to get client using PowerBI Access Token.</param>
        public ReportRepository(ITokenManager tokenManager, IExecuteProcedure executeProcedure, IPowerBIClientWrapper powerBIClientWrapper)
        {
            _tokenManager = tokenManager;
            _executeProcedure = executeProcedure;
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        /// <summary>
        /// This method is used to get all the reports from database.
        /// </summary>
        /// <param name="tenantId">Tenant Id of Report.</param>
        /// <param name="userId">User Id.</param>
        /// <param name="type">Type of Report.</param>
        /// <returns>Task of ReportsFromDb</returns>
        /// <exception cref="HttpRequestException">Exceptions from PowerBI API.</exception>
        public async Task<List<ReportsFromDb>> GetReportsFromDb(Guid tenantId, Guid userId, string type)
        {
            // The procedure call is the only awaited call, and only HttpOperationException is
            // converted here; any other exception, including a parse failure while mapping rows,
            // reaches the caller unchanged.
            try
            {
                // An empty tenant id is sent as null rather than as the all-zero Guid string, so
                // the request is not narrowed by tenant; the user id always goes as its string
                // form.
                var parameter = new Dictionary<string, object?>()
                {
                    { SQLConstants.TENANT_ID, tenantId.Equals(Guid.Empty) ? null : Convert.ToString(tenantId) },
                    { SQLConstants.USER_ID, Convert.ToString(userId) },
                    { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_REPORT }
                };

                var reportList = new List<ReportsFromDb>();
                var reportResponseList = await _executeProcedure.ExecuteReadProcedure(parameter, SQLConstants.USER_ASSET_DETAILS_SP);
                // Each row is mapped in the order the procedure returns it, and a row must hold
                // parseable Guids in TenantId and AssetId, or Guid.Parse throws.
                foreach (DataRow row in reportResponseList.Rows)
                {
                    // Empty BindedDatasetId and ReportPages columns become null; ReportPages
                    // otherwise holds a JSON array that is deserialized into a list of
                    // ExpandoObject.
                    var report = new ReportsFromDb
                    {
                        TenantId = Guid.Parse(Convert.ToString(row["TenantId"])!),
                        AssetId = Guid.Parse(Convert.ToString(row["AssetId"])!),
                        AssetType = Convert.ToString(row["AssetType"])!,
                        AssetName = Convert.ToString(row["AssetName"])!,
                        EmbedUrl = Convert.ToString(row["EmbedUrl"])!,
                        WebUrl = Convert.ToString(row["WebUrl"])!,
                        DatasetId = Convert.ToString(row["DatasetId"])!,
                        BindedDatasetId = !Convert.ToString(row["BindedDatasetId"])!.IsNullOrEmpty() ? Convert.ToString(row["BindedDatasetId"])! : null,
                        ReportType = Convert.ToString(row["ReportType"])!,
                        ReportPages = !Convert.ToString(row["ReportPages"])!.IsNullOrEmpty() ? JsonConvert.DeserializeObject<List<ExpandoObject>?>(Convert.ToString(row["ReportPages"])!) : null,
                        IsEffectiveIdentityRolesRequired = Convert.ToString(row["IsEffectiveIdentityRolesRequired"])!,
                        IsEffectiveIdentityRequired = Convert.ToString(row["IsEffectiveIdentityRequired"])!,
                        CanView = Convert.ToBoolean(row["CanView"]),
                        CanCreate = Convert.ToBoolean(row["CanCreate"]),
                        CanEdit = Convert.ToBoolean(row["CanEdit"]),
                        CanExport = Convert.ToBoolean(row["CanExport"]),
                    };

                    // The type filter keeps a row in three cases: ALL keeps every row, REPORT
                    // keeps POWER_BI_REPORT rows, and PAGINATED keeps PAGINATED_REPORT rows; a
                    // type matching none of them gives an empty list. For example, with type
                    // REPORT and rows of types POWER_BI_REPORT and PAGINATED_REPORT, only the
                    // first row is returned.
                    if (type == MessageConstants.ALL)
                    {
                        reportList.Add(report);
                    }
                    // The ALL check above is a separate if, so this REPORT/PAGINATED branch is
                    // still evaluated for every row.
                    if (type == MessageConstants.REPORT && (MessageConstants.POWER_BI_REPORT.Equals(report.ReportType)))
                    {
                        reportList.Add(report);
                    }
                    else if (type == MessageConstants.PAGINATED && (MessageConstants.PAGINATED_REPORT.Equals(report.ReportType)))
                    {
                        reportList.Add(report);
                    }
                }
                return reportList;
            }
            catch (HttpOperationException ex)
            {
                // Keeps Power BI's HTTP status code and a message built by ResponseHandler; the
                // original exception is not passed on as the inner exception.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// This function is used to clone Power BI Report.
        /// </summary>
        /// <param name="user">IUserDetails Instance.</param>
        /// <param name="reportId">Report to be cloned Id.</param>
        /// <param name="tenantId">Tenant Id of Report.</param>
        /// <param name="request">Request containing meta data of cloned report.</param>
        /// <returns>Cloned Report.</returns>
        /// <exception cref="HttpOperationException">To handle PowerBI REST API exceptions.</exception>
        /// <exception cref="HttpRequestException">To throw the exception in case of server error or no data insertion in database.</exception>
        public async Task<Report> CloneReport(IUserDetails user, Guid reportId, Guid tenantId, CloneReportRequest request)
        {
            // Tenant lookup and client creation run before the try, so their exceptions are
            // neither converted nor followed by cleanup.
            var tenantDetails = await user.GetTenantAndServicePrincipalProfile(tenantId);
            var pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);
            // Stays Guid.Empty until the clone succeeds; the HttpRequestException catch uses it to
            // decide whether a cloned report has to be deleted.
            Guid clonedReportId = Guid.Empty;
            try
            {
                // The source report must be in the user's asset list for this tenant, and the
                // first matching entry supplies the permission and identity settings.
                List<AssetInfo> assetInfo = await user.AssetList(tenantId);
                List<Guid> reportIds = assetInfo.Select(asset => asset.AssetId).ToList();
                if (reportIds.Contains(reportId))
                {
                    AssetInfo reportInfo = assetInfo.Where(asset => asset.AssetId == reportId).ToList()[0];
                    if (reportInfo.CanCreate)
                    {
                        // The clone is created in the tenant's workspace using the name and target
                        // details from the request.
                        var clonedReport = await _powerBIClientWrapper.CloneReportInGroupAsync(pbiClient, tenantDetails.TenantId, reportId, request);

                        // The id is recorded before any database work, so an HttpRequestException
                        // from the role lookup or insert leads to deleting the new report.
                        clonedReportId = clonedReport.Id;
                        var rowsAffected = 0;

                        // Looks up the id of the "Owner" role; Rows[0] requires the procedure to
                        // return at least one row.
                        var roleIdResponse = await _executeProcedure.ExecuteReadProcedure(new Dictionary<string, object?>
                         {
                            {SQLConstants.ROLE_NAME,"Owner" },
                            {SQLConstants.STATEMENT_TYPE,SQLConstants.SELECT }
                         }, SQLConstants.ROLE_SP);

                        // Ids are sent as lowercase strings, and the effective-identity flags, RLS
                        // roles and pages are copied from the source asset. RLS roles are joined
                        // with commas, so ["Sales", "HR"] is sent as "Sales,HR", and an empty list
                        // or empty pages is sent as null.
                        var parameterToMap = new Dictionary<string, object?>
                        {
                            {SQLConstants.ROLE_ID, roleIdResponse.Rows[0]["RoleId"]},
                            {SQLConstants.USER_ID,Convert.ToString(user.GetUserId()).ToLower() },
                            {SQLConstants.ASSET_ID,Convert.ToString(clonedReport.Id).ToLower() },
                            {SQLConstants.ASSET_NAME,clonedReport.Name },
                            {SQLConstants.ASSET_TYPE,MessageConstants.ASSET_TYPE_REPORT},
                            {SQLConstants.DATASET_ID,Convert.ToString(clonedReport.DatasetId).ToLower()},
                            {SQLConstants.EMBED_URL,clonedReport.EmbedUrl },
                            {SQLConstants.WEB_URL,clonedReport.WebUrl },
                            {SQLConstants.REPORT_TYPE,clonedReport.ReportType },
                            {SQLConstants.TENANT_ID, Convert.ToString(tenantDetails.TenantId).ToLower()},
                            {SQLConstants.IS_EFFECTIVE_IDENTITY_REQUIRED,reportInfo.IsEffectiveIdentityRequired },
                            { SQLConstants.IS_EFFECTIVE_IDENTITY_ROLES_REQUIRED,reportInfo.IsEffectiveIdentityRolesRequired },
                            {SQLConstants.RLS_ROLE, reportInfo.RlsRole.IsNullOrEmpty() ? null : string.Join(',', reportInfo.RlsRole) },
                            {SQLConstants.REPORT_PAGES,!reportInfo.ReportPages.IsNullOrEmpty() ? reportInfo.ReportPages : null },
                            {SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
                        };

                        // Inserts the user-asset mapping that gives the caller the Owner role on
                        // the cloned report.
                        rowsAffected = await _executeProcedure.ExecuteWriteProcedure(parameterToMap, SQLConstants.USER_ROLE_MAPPINGS_SP);

                        // Zero or a negative count counts as a failed insert; the resulting
                        // Conflict is caught below, and the clone is deleted.
                        if (rowsAffected <= 0)
                        {
                            throw new HttpRequestException(MessageConstants.DATA_NOT_INSERTED, null, HttpStatusCode.Conflict);
                        }

                        return clonedReport;
                    }
                    else
                    {
                        // This and the Forbidden below are caught by the HttpRequestException
                        // catch, but clonedReportId is still empty at that point, so nothing is
                        // deleted.
                        throw new HttpRequestException(MessageConstants.INSUFFICIENT_CREATE_PERMISSION, null, HttpStatusCode.Forbidden);
                    }
                }
                else
                {
                    throw new HttpRequestException(MessageConstants.INVALID_REPORT_OR_INSUFFICIENT_PERMISSION, null, HttpStatusCode.Forbidden);
                }
            }
            catch (HttpOperationException ex)
            {
                // An exception thrown from one catch clause is not caught by a sibling clause of
                // the same try, so this path runs no cleanup.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
            catch (HttpRequestException ex)
            {
                // The clone is deleted only once it exists; the original exception's message and
                // status code are then rethrown, without keeping it as the inner exception.
                if (!Guid.Empty.Equals(clonedReportId))
                {
                    await _powerBIClientWrapper.DeleteReportInGroupAsync(pbiClient, tenantDetails.TenantId, clonedReportId);
                }

                throw new HttpRequestException(ex.Message, null, ex.StatusCode);
            }
        }

        /// <summary>
        /// This method is to save report in the database.
        /// </summary>
        /// <param name="tenantId">Tenant Id of Report.</param>
        /// <param name="user">User Details.</param>
        /// <param name="reportId">Report Id.</param>
        /// <returns>Report stored in the database.</returns>
        /// <exception cref="HttpOperationException">Exceptions from PowerBI API.</exception>
        /// <exception cref="HttpRequestException">Exceptions related to database operations or server error.</exception>
        public async Task<ReportsFromDb> SaveReport(Guid tenantId, IUserDetails user, Guid reportId)
        {
            // As in CloneReport, these two calls are outside the try and get no conversion or
            // cleanup.
            var tenantDetails = await user.GetTenantAndServicePrincipalProfile(tenantId);
            var pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);

            try
            {
                // Reads the report's metadata and its page list from the tenant's workspace; both
                // must succeed before anything is written.
                var report = await _powerBIClientWrapper.GetReportInGroupAsync(pbiClient, tenantDetails.TenantId, reportId);

                var reportPagesResponse = await _powerBIClientWrapper.GetPagesInGroupAsync(pbiClient, tenantDetails.TenantId, reportId);
                var reportPages = reportPagesResponse.Value.ToList();
                // The pages are serialized once, and that JSON is reused for the REPORT_PAGES
                // parameter.
                var serializedReportPages = JsonConvert.SerializeObject(reportPages);

                // Round-tripping through JSON turns the typed pages into ExpandoObjects, the same
                // shape GetReportsFromDb produces from the stored column.
                var deserializedReportPages = JsonConvert.DeserializeObject<List<ExpandoObject>>(serializedReportPages ?? string.Empty);

                // The returned object mirrors what is inserted below; both identity flags are the
                // string "False", and the permission fields are left unset.
                var dbReport = new ReportsFromDb()
                {
                    TenantId = tenantDetails.TenantId,
                    AssetId = reportId,
                    AssetName = report.Name,
                    AssetType = MessageConstants.ASSET_TYPE_REPORT,
                    EmbedUrl = report.EmbedUrl,
                    WebUrl = report.WebUrl,
                    DatasetId = report.DatasetId,
                    ReportType = report.ReportType,
                    ReportPages = deserializedReportPages,
                    IsEffectiveIdentityRolesRequired = Convert.ToString(false),
                    IsEffectiveIdentityRequired = Convert.ToString(false)
                };

                var roleIdResponse = await _executeProcedure.ExecuteReadProcedure(new Dictionary<string, object?>
                {
                    {SQLConstants.ROLE_NAME,"Owner" },
                    {SQLConstants.STATEMENT_TYPE,SQLConstants.SELECT }
                }, SQLConstants.ROLE_SP);

                // Unlike CloneReport, the ids go as their original values rather than lowercase
                // strings, ROLES_SUPPORTED is null, and both identity flags are false. A report
                // with no pages sends null, not the "[]" JSON.
                var parameters = new Dictionary<string, object?>
                {
                    {SQLConstants.ROLE_ID,roleIdResponse.Rows[0]["RoleId"] },
                    {SQLConstants.USER_ID,user.GetUserId() },
                    {SQLConstants.ASSET_ID,report.Id },
                    {SQLConstants.ASSET_NAME,report.Name },
                    {SQLConstants.ASSET_TYPE,MessageConstants.ASSET_TYPE_REPORT },
                    {SQLConstants.DATASET_ID,report.DatasetId },
                    {SQLConstants.EMBED_URL,report.EmbedUrl },
                    {SQLConstants.WEB_URL,report.WebUrl },
                    {SQLConstants.REPORT_TYPE,report.ReportType},
                    {SQLConstants.TENANT_ID,tenantDetails.TenantId },
                    {SQLConstants.IS_EFFECTIVE_IDENTITY_REQUIRED,false },
                    {SQLConstants.IS_EFFECTIVE_IDENTITY_ROLES_REQUIRED,false },
                    {SQLConstants.ROLES_SUPPORTED,null },
                    {SQLConstants.REPORT_PAGES, reportPages.Count > 0 ? serializedReportPages : null },
                    {SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
                };

                var rowsAffected = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USER_ROLE_MAPPINGS_SP);

                // The Conflict thrown here is caught by the HttpRequestException catch below.
                if (rowsAffected <= 0)
                {
                    throw new HttpRequestException(MessageConstants.DATA_NOT_INSERTED, null, HttpStatusCode.Conflict);
                }

                return dbReport;
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
            catch (HttpRequestException ex)
            {
                // On a database failure, the report named by reportId is deleted from the
                // workspace before the message and status code are rethrown.
                await _powerBIClientWrapper.DeleteReportInGroupAsync(pbiClient, tenantDetails.TenantId, reportId);

                throw new HttpRequestException(ex.Message, null, ex.StatusCode);
            }
        }

        /// <summary>
        /// This method is used to delete report in Power BI.
        /// </summary>
        /// <param name="user">User Details.</param>
        /// <param name="reportId">Report Id.</param>
        /// <param name="tenantId">Tenant Id of Report.</param>
        /// <returns>Nothing</returns>
        /// <exception cref="HttpOperationException">Exceptions from PowerBI API.</exception>
        /// <exception cref="HttpRequestException">Exceptions related to database operations or server error.</exception>
        public async Task DeleteReport(IUserDetails user, Guid reportId, Guid tenantId)
        {
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across the
            // awaits below; without it the scope would not follow the continuations.
            using (TransactionScope? scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                try
                {
                    // Here the tenant lookup and client creation sit inside the try, so their
                    // HttpOperationExceptions are converted too.
                    var tenantDetails = await user.GetTenantAndServicePrincipalProfile(tenantId);
                    var pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);
                    var rowsAffected = 0;

                    var parameters = new Dictionary<string, object?>
                      {
                            { SQLConstants.ASSET_ID, reportId },
                            { SQLConstants.USER_ID, user.GetUserId() }
                       };

                    // The database row is deleted first, and the Power BI report is deleted only
                    // after the row count passes the checks below.
                    rowsAffected = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.DELETE_ASSET_SP);

                    // A count of 0 means no asset matched this id and user, and is reported as
                    // Conflict with the id in the message. A count of -1 becomes a 500, and any
                    // other count lets the deletion continue.
                    if (rowsAffected == 0)
                    {
                        throw new HttpRequestException($"{MessageConstants.INVALID_REPORT_ID} '{reportId}'", null, HttpStatusCode.Conflict);
                    }
                    else if (rowsAffected == -1)
                    {
                        throw new HttpRequestException(MessageConstants.SOMETHING_WENT_WRONG, null, HttpStatusCode.InternalServerError);
                    }

                    // If this call throws, Complete is skipped, so the ambient transaction is not
                    // committed when the scope is disposed.
                    await _powerBIClientWrapper.DeleteReportInGroupAsync(pbiClient, tenantDetails.TenantId, reportId);

                    // Marks the transaction to commit; it is reached only after both the database
                    // delete and the Power BI delete have succeeded.
                    scope.Complete();
                }
                catch (HttpOperationException ex)
                {
                    // Only Power BI errors are converted; the HttpRequestExceptions thrown from
                    // the row-count checks pass through unchanged.
                    throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
                }
                finally
                {
                    // Disposing the scope ends the transaction, committing only if Complete ran;
                    // the using block disposes it again when it exits.
                    scope.Dispose();
                }
            }
        }

        /// <summary>
        /// This method is to get Report from database.
        /// </summary>
        /// <param name="userId">User Id.</param>
        /// <param name="reportId">Report Id.</param>
        /// <returns>Report with details.</returns>
        /// <exception cref="HttpOperationException">Exceptions from PowerBI API.</exception>
        /// <exception cref="HttpRequestException">Exceptions related to database operations or server error.</exception>
        public async Task<ReportsFromDb> GetReportFromDb(Guid userId, Guid reportId)
        {
            try
            {
                // Unlike GetReportsFromDb, no tenant id is sent; the asset id and user id select
                // the row.
                var parameter = new Dictionary<string, object?>()
                {
                    { SQLConstants.USER_ID,Convert.ToString(userId) },
                    { SQLConstants.ASSET_ID,Convert.ToString(reportId) },
                    { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_REPORT }
                };
                var reports = new List<ReportsFromDb>();
                var reportResponse = await _executeProcedure.ExecuteReadProcedure(parameter, SQLConstants.USER_ASSET_DETAILS_SP);
                // No rows means the report is missing or not visible to the user, and both cases
                // get the same Forbidden below.
                if (reportResponse.Rows.Count > 0)
                {
                    foreach (DataRow row in reportResponse.Rows)
                    {
                        // This mapping leaves out ReportPages, so the returned report never
                        // carries pages.
                        var report = new ReportsFromDb
                        {
                            TenantId = Guid.Parse(Convert.ToString(row["TenantId"])!),
                            AssetId = Guid.Parse(Convert.ToString(row["AssetId"])!),
                            AssetType = Convert.ToString(row["AssetType"])!,
                            AssetName = Convert.ToString(row["AssetName"])!,
                            EmbedUrl = Convert.ToString(row["EmbedUrl"])!,
                            WebUrl = Convert.ToString(row["WebUrl"])!,
                            DatasetId = Convert.ToString(row["DatasetId"])!,
                            BindedDatasetId = !Convert.ToString(row["BindedDatasetId"])!.IsNullOrEmpty() ? Convert.ToString(row["BindedDatasetId"])! : null,
                            ReportType = Convert.ToString(row["ReportType"])!,
                            IsEffectiveIdentityRolesRequired = Convert.ToString(row["IsEffectiveIdentityRolesRequired"])!,
                            IsEffectiveIdentityRequired = Convert.ToString(row["IsEffectiveIdentityRequired"])!,
                            CanView = Convert.ToBoolean(row["CanView"]),
                            CanCreate = Convert.ToBoolean(row["CanCreate"]),
                            CanEdit = Convert.ToBoolean(row["CanEdit"]),
                            CanExport = Convert.ToBoolean(row["CanExport"]),
                        };
                        reports.Add(report);
                    }
                    // Every row is mapped, but only the first, in procedure order, is returned.
                    return reports.First();
                }
                // Thrown inside the try but not caught by it, because the catch handles only
                // HttpOperationException.
                throw new HttpRequestException(MessageConstants.INVALID_REPORT_OR_INSUFFICIENT_PERMISSION, null, HttpStatusCode.Forbidden);
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }
    }
}
