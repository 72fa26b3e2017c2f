/*
 * Reads the dashboards a user can access from the database, and deletes a dashboard both there and
 * in the Power BI workspace. Both read methods call USER_ASSET_DETAILS_SP with the asset type
 * fixed to dashboard. They map each row to a ReportsFromDb carrying URLs, dataset id, identity
 * flags and the four permission flags. DeleteDashboard resolves the tenant's service principal
 * profile, gets a PowerBIClient, runs DELETE_ASSET_SP and only then asks Power BI to delete. All
 * of that runs inside an async-flowing TransactionScope, which is completed only when both steps
 * succeed.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.PowerBI.Api;
using Microsoft.Rest;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;

namespace TELTARO.BIHub.API.Repository
{
    public class DashboardRepository : IDashboardRepository
    {
        /// <summary>
        /// Supplies a PowerBIClient for a service principal profile; used only by DeleteDashboard.
        /// </summary>
        private readonly ITokenManager _tokenManager;
        private readonly IExecuteProcedure _executeProcedure;
        /// <summary>
        /// Sends the Power BI dashboard delete on behalf of DeleteDashboard.
        /// </summary>
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public DashboardRepository(ITokenManager tokenManager, IExecuteProcedure executeProcedure, IPowerBIClientWrapper powerBIClientWrapper)
        {
            _tokenManager = tokenManager;
            _executeProcedure = executeProcedure;
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        /// <summary>
        /// No permission filtering happens here, so every row the procedure yields is returned. A
        /// Guid.Empty tenant is sent as null, leaving the procedure to decide how an absent tenant
        /// is treated.
        /// </summary>
        public async Task<List<ReportsFromDb>> FetchDashboardsFromDb(Guid tenantId, Guid userId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.TENANT_ID, tenantId.Equals(Guid.Empty) ? null :Convert.ToString(tenantId).ToLower() },
                { SQLConstants.USER_ID, Convert.ToString(userId).ToLower() },
                { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_DASHBOARD}
            };

            List<ReportsFromDb> dashboardList = new List<ReportsFromDb>();
            DataTable dashboardViews = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.USER_ASSET_DETAILS_SP);

            // Guid.Parse throws on a TenantId or AssetId that is not a GUID, and Convert.ToBoolean
            // throws on DBNull in a permission column, so one bad row aborts the whole list.
            foreach (DataRow myRow in dashboardViews.Rows)
            {
                ReportsFromDb dashboardView = new ReportsFromDb
                {
                    TenantId = Guid.Parse(Convert.ToString(myRow["TenantId"])),
                    AssetId = Guid.Parse(Convert.ToString(myRow["AssetId"])),
                    AssetType = Convert.ToString(myRow["AssetType"]),
                    AssetName = Convert.ToString(myRow["AssetName"]),
                    EmbedUrl = Convert.ToString(myRow["EmbedUrl"]),
                    WebUrl = Convert.ToString(myRow["WebUrl"]),
                    DatasetId = Convert.ToString(myRow["DatasetId"]),
                    ReportType = Convert.ToString(myRow["ReportType"]),
                    IsEffectiveIdentityRolesRequired = Convert.ToString(myRow["IsEffectiveIdentityRolesRequired"]),
                    IsEffectiveIdentityRequired = Convert.ToString(myRow["IsEffectiveIdentityRequired"]),
                    CanView = Convert.ToBoolean(myRow["CanView"]),
                    CanCreate = Convert.ToBoolean(myRow["CanCreate"]),
                    CanEdit = Convert.ToBoolean(myRow["CanEdit"]),
                    CanExport = Convert.ToBoolean(myRow["CanExport"]),
                };
                dashboardList.Add(dashboardView);
            }
            return dashboardList;
        }

        /// <summary>
        /// No tenant id is passed here, so the match rests on the user, the asset id and the
        /// dashboard type.
        /// </summary>
        public async Task<ReportsFromDb> FetchDashboardFromDb(Guid userId, Guid dashboardId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.USER_ID, Convert.ToString(userId).ToLower() },
                { SQLConstants.ASSET_ID, Convert.ToString(dashboardId).ToLower() },
                { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_DASHBOARD}
            };

            List<ReportsFromDb> dashboards = new List<ReportsFromDb>();
            DataTable dashboardViewResult = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.USER_ASSET_DETAILS_SP);

            // With rows, the first mapped dashboard is returned, though every row is parsed first
            // and a bad later row still throws. With no rows, the request is refused with 403
            // Forbidden naming the id, which covers both an unknown id and missing permission.
            if (dashboardViewResult.Rows.Count > 0)
            {
                foreach (DataRow myRow in dashboardViewResult.Rows)
                {
                    ReportsFromDb dashboard = new ReportsFromDb
                    {
                        TenantId = Guid.Parse(Convert.ToString(myRow["TenantId"])),
                        AssetId = Guid.Parse(Convert.ToString(myRow["AssetId"])),
                        AssetType = Convert.ToString(myRow["AssetType"]),
                        AssetName = Convert.ToString(myRow["AssetName"]),
                        EmbedUrl = Convert.ToString(myRow["EmbedUrl"]),
                        WebUrl = Convert.ToString(myRow["WebUrl"]),
                        DatasetId = Convert.ToString(myRow["DatasetId"]),
                        ReportType = Convert.ToString(myRow["ReportType"]),
                        IsEffectiveIdentityRolesRequired = Convert.ToString(myRow["IsEffectiveIdentityRolesRequired"]),
                        IsEffectiveIdentityRequired = Convert.ToString(myRow["IsEffectiveIdentityRequired"]),
                        CanView = Convert.ToBoolean(myRow["CanView"]),
                        CanCreate = Convert.ToBoolean(myRow["CanCreate"]),
                        CanEdit = Convert.ToBoolean(myRow["CanEdit"]),
                        CanExport = Convert.ToBoolean(myRow["CanExport"]),
                    };
                    dashboards.Add(dashboard);
                }
                return dashboards.First();
            }
            throw new HttpRequestException(MessageConstants.INVALID_DASHBOARD_OR_INSUFFICIENT_PERMISSION + $" '{dashboardId}'", null, HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// The user object resolves the tenant's workspace and service principal profile for the
        /// given tenantId, and supplies the user id sent to the delete procedure.
        /// </summary>
        public async Task DeleteDashboard(IUserDetails user, Guid dashboardId, Guid tenantId)
        {
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaits below; without it, disposing the scope after a continuation on another thread
            // would throw.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                try
                {
                    // The profile and the client are fetched before any delete, so a failure here
                    // leaves both the database and Power BI untouched.
                    TenantModel tenantDetails = await user.GetTenantAndServicePrincipalProfile(tenantId);
                    PowerBIClient pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);

                    int wasSuccessful = 0;
                    Dictionary<string, object> param = new Dictionary<string, object>()
                    {
                            { SQLConstants.ASSET_ID, dashboardId},
                            { SQLConstants.USER_ID, user.GetUserId() }
                    };

                    // A result of 0 is reported as 409 Conflict naming the dashboard id as
                    // invalid, and -1 as 500. Any other value goes on to the Power BI delete.
                    wasSuccessful = await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.DELETE_ASSET_SP);
                    if (wasSuccessful == 0)
                    {
                        throw new HttpRequestException(MessageConstants.INVALID_DASHBOARD_ID + $" '{dashboardId}'", null, HttpStatusCode.Conflict);
                    }

                    else if (wasSuccessful == -1)
                    {
                        throw new HttpRequestException(MessageConstants.SOMETHING_WENT_WRONG, null, HttpStatusCode.InternalServerError);
                    }

                    // Runs after the database step and before Complete, so if Power BI throws,
                    // Complete is skipped and the scope ends without committing.
                    await _powerBIClientWrapper.DeleteDashboardInGroupAsync(pbiClient, tenantDetails.TenantId, dashboardId);
                    scope.Complete();
                }
                catch (HttpOperationException e)
                {
                    // A Power BI HttpOperationException becomes an HttpRequestException with the
                    // same status code and a message built by ResponseHandler. The
                    // HttpRequestExceptions thrown above pass through unchanged.
                    throw new HttpRequestException(ResponseHandler.GetErrorMessage(e), null, e.Response.StatusCode);
                }
                finally
                {
                    scope.Dispose();
                }
            }
        }
    }
}
