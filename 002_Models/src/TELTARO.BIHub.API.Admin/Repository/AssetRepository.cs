/*
 * Reads Power BI content for one workspace through a client tied to a service principal profile,
 * and reads or deletes asset and tenant rows through stored procedures. The Power BI calls catch
 * `Microsoft.Rest.HttpOperationException` and rethrow it as `HttpRequestException` carrying the
 * response status code. `GetAssetsModel` builds on the tenant-level `GetAssets` overload. It
 * groups the stored rows by asset type and links each report to its dataset by id. It then returns
 * anonymous objects shaped for serialization. The class holds no state of its own beyond the three
 * injected dependencies.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.AnalysisServices.Tabular;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class AssetRepository : IAssetRepository
    {
        private readonly ITokenManager _tokenManager;
        private readonly IExecuteProcedure _executeProcedure;
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;
        public AssetRepository(ITokenManager tokenManager, IExecuteProcedure executeProcedure, IPowerBIClientWrapper powerBIClientWrapper)
        {
            _tokenManager = tokenManager;
            _executeProcedure = executeProcedure;
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        public async Task<Asset> GetAssets(Guid servicePrinicipalProfileId, Guid workspaceId)
        {
            try
            {
                var powerBIClient = await _tokenManager.GetPowerBIClient(servicePrinicipalProfileId);
                var getReportsTask = _powerBIClientWrapper.GetReportsInGroupAsync(powerBIClient, workspaceId);
                var getDashboardsTask = _powerBIClientWrapper.GetDashboardsInGroupAsync(powerBIClient, workspaceId);
                var getDatasetsTask = _powerBIClientWrapper.GetDatasetsInGroupAsync(powerBIClient, workspaceId);
                // All three requests are started before this await, so they run concurrently. By
                // the time `.Result` is read below, each task has already completed and the reads
                // do not block. If any request fails, the awaited `WhenAll` rethrows that failure,
                // and an `HttpOperationException` lands in the catch.
                await Task.WhenAll(getReportsTask, getDashboardsTask, getDatasetsTask);
                var reports = getReportsTask.Result;
                var dashboards = getDashboardsTask.Result;
                var datasets = getDatasetsTask.Result;
                return new Asset { Dashboards = dashboards.Value, Reports = reports.Value, Datasets = datasets.Value };
            }
            catch (Microsoft.Rest.HttpOperationException ex)
            {
                // The SDK exception is turned into an `HttpRequestException` that keeps the Power
                // BI status code. Its message is the handler's text, " - ", and then the original
                // exception message.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex) + " - " + ex.Message, null, ex.Response.StatusCode);
            }
        }

        public async Task<List<Page>> GetPagesInReport(Guid servicePrinicipalProfileId, Guid workspaceId, Guid reportId)
        {
            try
            {
                var powerBIClient = await _tokenManager.GetPowerBIClient(servicePrinicipalProfileId);
                var pages = await _powerBIClientWrapper.GetPagesInGroupAsync(powerBIClient, workspaceId, reportId);
                // The page collection from the SDK is copied into a `List` so callers get a
                // concrete list type.
                return pages.Value.ToList();
            }
            catch (Microsoft.Rest.HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex) + " - " + ex.Message, null, ex.Response.StatusCode);
            }
        }
        /// <summary>
        /// Tenant ids are sent as lowercase strings, and the `SELECT` statement type picks the read
        /// branch of `ASSET_SP`. `Convert.ToString` turns `DBNull` into an empty string, so a null
        /// id column makes `Guid.Parse` throw `FormatException`. A null flag column makes
        /// `Convert.ToBoolean` throw. When there are no rows, the result is an empty list.
        /// </summary>
        public async Task<List<AssetModel>> GetAssets(Guid tenantId)
        {
            var dataParameter = new Dictionary<string, dynamic> {
                { "@TenantId", Convert.ToString(tenantId).ToLower() },
                { "@StatementType", SQLConstants.SELECT}
            };
            DataTable dt = await _executeProcedure.ExecuteReadProcedure(dataParameter, SQLConstants.ASSET_SP);
            var assets = new List<AssetModel>();
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    var asset = new AssetModel();
                    asset.TenantId = Guid.Parse(Convert.ToString(row["TenantId"]));
                    asset.AssetId = Guid.Parse(Convert.ToString(row["AssetId"]));
                    asset.AssetType = Convert.ToString(row["AssetType"]);
                    asset.AssetName = Convert.ToString(row["AssetName"]);
                    asset.ReportType = Convert.ToString(row["ReportType"]);
                    asset.ReportPages = Convert.ToString(row["ReportPages"]);
                    asset.DatasetId = Convert.ToString(row["DatasetId"]);
                    asset.RolesSupported = Convert.ToString(row["RolesSupported"]);
                    asset.IsEffectiveIdentityRolesRequired = Convert.ToBoolean(row["IsEffectiveIdentityRolesRequired"]);
                    asset.IsEffectiveIdentityRequired = Convert.ToBoolean(row["IsEffectiveIdentityRequired"]);
                    assets.Add(asset);
                }
            }
            return assets;
        }

        /// <summary>
        /// Connects to the dataset server for the tenant and collects every role name of the
        /// database named `datasetName`. The names are joined with commas, for example roles Reader
        /// and Admin give "Reader,Admin". A model with no roles gives an empty string. Any failure,
        /// including connecting or looking up the database, is swallowed and returns null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public async Task<string?> GetDatasetRoles(string datasetName, TenantModel tenant)
        {

            try
            {
                var workspaceName = tenant.TenantName;
                var powerBIClient = await _tokenManager.GetPowerBIClient(tenant.ServicePrincipalProfileId);
                var workspaces = await _powerBIClientWrapper.GetGroupsAsync(powerBIClient);
                if (workspaces.Value.Count > 0)
                {
                    workspaceName = workspaces.Value[0].Name;
                }
                var connectionstring = _tokenManager.GetDatasourceConnectionString(tenant.TenantName);
                // `using var` keeps the connection open until the method returns, which is after
                // the roles have been read.
                using var server = new Server();
                server.Connect(connectionstring);
                var database = server.Databases.GetByName(datasetName);
                var model = database.Model;
                var allRoles = new List<string>();
                if (model.Roles.Count > 0)
                {

                    foreach (var item in model.Roles)
                    {

                        allRoles.Add(item.Name);
                    }
                }
                return string.Join(",", allRoles);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each asset type is matched by comparing the row's `AssetType` text, case-sensitively,
        /// with the enum member's name, for example "Report". Rows whose type matches none of the
        /// three are dropped.
        /// </summary>
        public async Task<TenantAssetModel> GetAssetsModel(TenantModel tenant)
        {
            var newAssetModel = await GetAssets(tenant.TenantId);
            var listOfReport = newAssetModel.FindAll(asset => asset.AssetType == Convert.ToString(AssetType.Report));
            var listOfDashboard = newAssetModel.FindAll(asset => asset.AssetType == Convert.ToString(AssetType.Dashboard));
            var listOfDataset = newAssetModel.FindAll(asset => asset.AssetType == Convert.ToString(AssetType.Dataset));

            var reports = new List<dynamic>();
            var dashboards = new List<dynamic>();
            var datasets = new List<dynamic>();

            if (listOfReport.Count > 0)
            {
                foreach (var report in listOfReport)
                {
                    dynamic datasetDetails = null;
                    // A report gets `DatasetDetails` only when its `DatasetId` is set and a
                    // dataset row matches it. Otherwise `DatasetDetails` stays null.
                    if (listOfDataset.Count > 0 && report.DatasetId != null)
                    {
                        // `Convert.ToString` on a `Guid` gives lowercase hyphenated text, so the
                        // match succeeds only when `DatasetId` is stored in that exact form. When
                        // several rows match, the first one wins.
                        var foundDataset = listOfDataset.Find(dataset => Convert.ToString(dataset.AssetId) == report.DatasetId);
                        if (foundDataset != null)
                        {
                            datasetDetails = new
                            {
                                Id = foundDataset.AssetId,
                                Name = foundDataset.AssetName,
                                IsEffectiveIdentityRequired = Convert.ToBoolean(foundDataset.IsEffectiveIdentityRequired),
                                IsEffectiveIdentityRolesRequired = Convert.ToBoolean(foundDataset.IsEffectiveIdentityRolesRequired),
                                Roles = foundDataset.RolesSupported.IsNullOrEmpty() ? null : foundDataset.RolesSupported?.Split(",").ToList()
                            };
                        }
                    }
                    reports.Add(new
                    {
                        Id = report.AssetId,
                        Name = report.AssetName,
                        ReportType = report.ReportType,
                        Pages = report.ReportPages.IsNullOrEmpty() ? null : JsonConvert.DeserializeObject<List<ExpandoObject>>(report.ReportPages ?? string.Empty),
                        DatasetDetails = datasetDetails
                    });
                }

            }
            // Dashboards are exposed with only their id and name.
            if (listOfDashboard.Count > 0)
            {
                foreach (var dashboard in listOfDashboard)
                {
                    var newDashboard = new
                    {
                        Id = dashboard.AssetId,
                        Name = dashboard.AssetName
                    };
                    dashboards.Add(newDashboard);
                }

            }
            // Every dataset row is listed here, whether or not a report references it. Each entry
            // has the same shape as a report's `DatasetDetails`.
            if (listOfDataset.Count > 0)
            {
                foreach (var dataset in listOfDataset)
                {
                    var newDataset = new
                    {
                        Id = dataset.AssetId,
                        Name = dataset.AssetName,
                        IsEffectiveIdentityRequired = Convert.ToBoolean(dataset.IsEffectiveIdentityRequired),
                        IsEffectiveIdentityRolesRequired = Convert.ToBoolean(dataset.IsEffectiveIdentityRolesRequired),
                        Roles = dataset.RolesSupported.IsNullOrEmpty() ? null : dataset.RolesSupported?.Split(",").ToList()
                    };
                    datasets.Add(newDataset);
                }
            }

            // Any asset type with no rows yields an empty list rather than null.
            var tenantDetails = new TenantAssetModel()
            {
                TenantId = tenant.TenantId,
                TenantName = tenant.TenantName,
                Reports = reports,
                Dashboards = dashboards,
                Datasets = datasets
            };
            return tenantDetails;
        }

        /// <summary>
        /// Runs the `DELETE` branch of `ASSET_SP` for the tenant's lowercase id. The integer
        /// returned by the write procedure is passed through unchanged.
        /// </summary>
        public async Task<int> DeleteAssetTenant(Guid tenantId)
        {
            var dataParameter = new Dictionary<string, dynamic> {
                { "@TenantId", Convert.ToString(tenantId).ToLower() },
                { "@StatementType", SQLConstants.DELETE}
            };
            var result = await _executeProcedure.ExecuteWriteProcedure(dataParameter, SQLConstants.ASSET_SP);
            return result;
        }

        /// <summary>
        /// Reads tenant rows from `TENANTS_SP` and collects their profile ids without duplicates,
        /// in row order. The first row's id is returned. When no rows come back, the result is
        /// `Guid.Empty`.
        /// </summary>
        public async Task<Guid> GetServicePrinicipalProfileIdByTenant(Guid tenantId)
        {
            var dataParameter = new Dictionary<string, dynamic> {
                { "@TenantId", Convert.ToString(tenantId).ToLower() },
                { "@StatementType", SQLConstants.SELECT}
            };
            DataTable dt = await _executeProcedure.ExecuteReadProcedure(dataParameter, SQLConstants.TENANTS_SP);
            var servicePrinicipalProfileList = new List<Guid>();
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // `Guid.Parse` throws when the column is null or is not a valid GUID.
                    Guid servicePrinicipalProfileId = Guid.Parse(Convert.ToString(row["ServicePrincipalProfileId"]).ToLower());
                    if (!servicePrinicipalProfileList.Contains(servicePrinicipalProfileId))
                    {
                        servicePrinicipalProfileList.Add(servicePrinicipalProfileId);
                    }

                }
                return servicePrinicipalProfileList.First();

            }

            return new Guid();
        }
    }
}
