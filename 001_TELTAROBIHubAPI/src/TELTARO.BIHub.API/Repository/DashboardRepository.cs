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
        private readonly ITokenManager _tokenManager;
        private readonly IExecuteProcedure _executeProcedure;
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public DashboardRepository(ITokenManager tokenManager, IExecuteProcedure executeProcedure, IPowerBIClientWrapper powerBIClientWrapper)
        {
            _tokenManager = tokenManager;
            _executeProcedure = executeProcedure;
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        public async Task<List<ReportsFromDb>> FetchDashboardsFromDb(System.Guid tenantId, System.Guid userId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.TENANT_ID, tenantId.Equals(System.Guid.Empty) ? null :System.Convert.ToString(tenantId).ToLower() },
                { SQLConstants.USER_ID, System.Convert.ToString(userId).ToLower() },
                { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_DASHBOARD}
            };

            List<ReportsFromDb> dashboardList = new List<ReportsFromDb>();
            DataTable dashboardViews = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.USER_ASSET_DETAILS_SP);

            foreach (DataRow myRow in dashboardViews.Rows)
            {
                ReportsFromDb dashboardView = new ReportsFromDb
                {
                    TenantId = System.Guid.Parse(System.Convert.ToString(myRow["TenantId"])),
                    AssetId = System.Guid.Parse(System.Convert.ToString(myRow["AssetId"])),
                    AssetType = System.Convert.ToString(myRow["AssetType"]),
                    AssetName = System.Convert.ToString(myRow["AssetName"]),
                    EmbedUrl = System.Convert.ToString(myRow["EmbedUrl"]),
                    WebUrl = System.Convert.ToString(myRow["WebUrl"]),
                    DatasetId = System.Convert.ToString(myRow["DatasetId"]),
                    ReportType = System.Convert.ToString(myRow["ReportType"]),
                    IsEffectiveIdentityRolesRequired = System.Convert.ToString(myRow["IsEffectiveIdentityRolesRequired"]),
                    IsEffectiveIdentityRequired = System.Convert.ToString(myRow["IsEffectiveIdentityRequired"]),
                    CanView = System.Convert.ToBoolean(myRow["CanView"]),
                    CanCreate = System.Convert.ToBoolean(myRow["CanCreate"]),
                    CanEdit = System.Convert.ToBoolean(myRow["CanEdit"]),
                    CanExport = System.Convert.ToBoolean(myRow["CanExport"]),
                };
                dashboardList.Add(dashboardView);
            }
            return dashboardList;
        }

        public async Task<ReportsFromDb> FetchDashboardFromDb(System.Guid userId, System.Guid dashboardId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.USER_ID, System.Convert.ToString(userId).ToLower() },
                { SQLConstants.ASSET_ID, System.Convert.ToString(dashboardId).ToLower() },
                { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_DASHBOARD}
            };

            List<ReportsFromDb> dashboards = new List<ReportsFromDb>();
            DataTable dashboardViewResult = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.USER_ASSET_DETAILS_SP);

            if (dashboardViewResult.Rows.Count > 0)
            {
                foreach (DataRow myRow in dashboardViewResult.Rows)
                {
                    ReportsFromDb dashboard = new ReportsFromDb
                    {
                        TenantId = System.Guid.Parse(System.Convert.ToString(myRow["TenantId"])),
                        AssetId = System.Guid.Parse(System.Convert.ToString(myRow["AssetId"])),
                        AssetType = System.Convert.ToString(myRow["AssetType"]),
                        AssetName = System.Convert.ToString(myRow["AssetName"]),
                        EmbedUrl = System.Convert.ToString(myRow["EmbedUrl"]),
                        WebUrl = System.Convert.ToString(myRow["WebUrl"]),
                        DatasetId = System.Convert.ToString(myRow["DatasetId"]),
                        ReportType = System.Convert.ToString(myRow["ReportType"]),
                        IsEffectiveIdentityRolesRequired = System.Convert.ToString(myRow["IsEffectiveIdentityRolesRequired"]),
                        IsEffectiveIdentityRequired = System.Convert.ToString(myRow["IsEffectiveIdentityRequired"]),
                        CanView = System.Convert.ToBoolean(myRow["CanView"]),
                        CanCreate = System.Convert.ToBoolean(myRow["CanCreate"]),
                        CanEdit = System.Convert.ToBoolean(myRow["CanEdit"]),
                        CanExport = System.Convert.ToBoolean(myRow["CanExport"]),
                    };
                    dashboards.Add(dashboard);
                }
                return dashboards.First();
            }
            throw new HttpRequestException(MessageConstants.INVALID_DASHBOARD_OR_INSUFFICIENT_PERMISSION + $" '{dashboardId}'", null, System.Net.HttpStatusCode.Forbidden);
        }

        public async Task DeleteDashboard(IUserDetails user, System.Guid dashboardId, System.Guid tenantId)
        {
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                try
                {
                    TenantModel tenantDetails = await user.GetTenantAndServicePrincipalProfile(tenantId);
                    PowerBIClient pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);

                    int wasSuccessful = 0;
                    Dictionary<string, object> param = new Dictionary<string, object>()
                    {
                            { SQLConstants.ASSET_ID, dashboardId},
                            { SQLConstants.USER_ID, user.GetUserId() }
                    };

                    wasSuccessful = await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.DELETE_ASSET_SP);
                    if (wasSuccessful == 0)
                    {
                        throw new HttpRequestException(MessageConstants.INVALID_DASHBOARD_ID + $" '{dashboardId}'", null, System.Net.HttpStatusCode.Conflict);
                    }

                    else if (wasSuccessful == -1)
                    {
                        throw new HttpRequestException(MessageConstants.SOMETHING_WENT_WRONG, null, System.Net.HttpStatusCode.InternalServerError);
                    }

                    await _powerBIClientWrapper.DeleteDashboardInGroupAsync(pbiClient, tenantDetails.TenantId, dashboardId);
                    scope.Complete();
                }
                catch (HttpOperationException e)
                {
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
