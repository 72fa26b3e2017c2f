/*
 * Reads the datasets a user may create with, and deletes a dataset from both the database and the
 * Power BI workspace. The read methods call USER_ASSET_DETAILS_SP with the dataset asset type and
 * map rows to ReportsFromDb. Unlike the dashboard reads, they keep only rows whose CanCreate flag
 * is true. DeleteDataset resolves the tenant's service principal profile, gets a PowerBIClient,
 * runs DELETE_ASSET_SP and then deletes in Power BI. All of that runs inside an async-flowing
 * TransactionScope that is completed only after both succeed.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Service;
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
    public class DatasetRepository : IDatasetRepository
    {
        /// <summary>
        /// Supplies a PowerBIClient for a service principal profile; used only by DeleteDataset.
        /// </summary>
        private readonly ITokenManager _tokenManager;
        private readonly IExecuteProcedure _executeProcedure;
        /// <summary>
        /// Sends the Power BI dataset delete on behalf of DeleteDataset.
        /// </summary>
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public DatasetRepository(ITokenManager tokenManager, IExecuteProcedure executeProcedure, IPowerBIClientWrapper powerBIClientWrapper)
        {
            _tokenManager = tokenManager;
            _executeProcedure = executeProcedure;
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        /// <summary>
        /// A Guid.Empty tenant is sent as null, the same convention as FetchDashboardsFromDb, so
        /// the procedure decides how an absent tenant is treated.
        /// </summary>
        public async Task<List<ReportsFromDb>> GetDatasetsFromDb(Guid tenantId, Guid userId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.TENANT_ID, tenantId.Equals( Guid.Empty) ? null : Convert.ToString(tenantId) },
                { SQLConstants.USER_ID, Convert.ToString(userId) },
                { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_DATASET}
            };

            List<ReportsFromDb> datasetList = new List<ReportsFromDb>();
            DataTable datasetViews = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.USER_ASSET_DETAILS_SP);

            // Any row that fails Guid.Parse, or has DBNull in a permission column, throws and
            // aborts the whole list, whether or not it would pass the CanCreate filter.
            foreach (DataRow myRow in datasetViews.Rows)
            {
                ReportsFromDb datasetView = new ReportsFromDb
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
                // Rows without CanCreate are dropped, so a dataset the user can only view never
                // appears. For example, three rows with CanCreate true, false, true give a list of
                // two.
                if (datasetView.CanCreate)
                {
                    datasetList.Add(datasetView);
                }
            }
            return datasetList;
        }

        /// <summary>
        /// datasetId is a string and reaches the procedure as given, with no GUID parsing or case
        /// change.
        /// </summary>
        public async Task<ReportsFromDb> GetDatasetFromDb(Guid userId, string datasetId)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { SQLConstants.USER_ID, Convert.ToString(userId) },
                { SQLConstants.ASSET_ID, datasetId },
                { SQLConstants.ASSET_TYPE, MessageConstants.ASSET_TYPE_DATASET}
            };

            List<ReportsFromDb> datasets = new List<ReportsFromDb>();
            DataTable datasetView = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.USER_ASSET_DETAILS_SP);

            // Two paths lead to the same 403: no rows at all, or rows of which none has CanCreate.
            // Otherwise the first row with CanCreate is returned.
            if (datasetView.Rows.Count > 0)
            {
                foreach (DataRow myRow in datasetView.Rows)
                {
                    ReportsFromDb dataset = new ReportsFromDb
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
                    if (dataset.CanCreate)
                    {
                        datasets.Add(dataset);
                    }
                }

                // Rows came back but every one lacked CanCreate, so the user is refused just as if
                // the dataset did not exist.
                if (datasets.Count == 0)
                {
                    throw new HttpRequestException(MessageConstants.INVALID_DATASET_OR_INSUFFICIENT_PERMISSION + " '" + datasetId + "'", null, HttpStatusCode.Forbidden);
                }
                return datasets.First();
            }
            throw new HttpRequestException(MessageConstants.INVALID_DATASET_OR_INSUFFICIENT_PERMISSION + " '" + datasetId + "'", null, HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// Follows the same order as DeleteDashboard. datasetId stays a string throughout, both for
        /// the procedure and for the Power BI call.
        /// </summary>
        public async Task DeleteDataset(IUserDetails user, string datasetId, Guid tenantId)
        {
            // Async flow is enabled so the ambient transaction survives the awaits; without it,
            // disposing the scope after a continuation on another thread would throw.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                try
                {
                    // The profile and the client are resolved before anything is deleted, so a
                    // failure here changes nothing in the database or Power BI.
                    TenantModel tenantDetails = await user.GetTenantAndServicePrincipalProfile(tenantId);
                    PowerBIClient pbiClient = await _tokenManager.GetPowerBIClient(tenantDetails.ServicePrincipalProfileId);

                    int wasSuccessfull = 0;

                    Dictionary<string, object> param = new Dictionary<string, object>()
                    {
                            { SQLConstants.ASSET_ID, datasetId },
                            { SQLConstants.USER_ID, user.GetUserId() }
                    };

                    // A result of 0 is reported as 409 Conflict naming the dataset id as invalid,
                    // and -1 as 500. Any other value continues to the Power BI delete.
                    wasSuccessfull = await _executeProcedure.ExecuteWriteProcedure(param, SQLConstants.DELETE_ASSET_SP);

                    if (wasSuccessfull == 0)
                    {
                        throw new HttpRequestException(MessageConstants.INVALID_DATASET_ID + " '" + datasetId + "'", null, HttpStatusCode.Conflict);
                    }

                    else if (wasSuccessfull == -1)
                    {
                        throw new HttpRequestException(MessageConstants.SOMETHING_WENT_WRONG, null, HttpStatusCode.InternalServerError);
                    }

                    // Placed after the database step and before Complete, so if Power BI throws,
                    // Complete is skipped and the scope ends without committing.
                    await _powerBIClientWrapper.DeleteDatasetInGroupAsync(pbiClient, tenantDetails.TenantId, datasetId);

                    scope.Complete();
                }

                catch (HttpOperationException e)
                {
                    // Power BI client failures are turned into HttpRequestException carrying the
                    // same status code and a ResponseHandler message. The HttpRequestExceptions
                    // thrown above are not caught and propagate unchanged.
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
