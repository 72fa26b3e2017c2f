/*
 * Loads the assets a user can reach through the user-asset stored procedure and sorts them into
 * reports, dashboards and datasets. One procedure call returns all rows; each row is mapped to a
 * ReportsFromDb and routed by its AssetType into one of three lists, which are returned together
 * in an Asset.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Data;

namespace TELTARO.BIHub.API.Repository
{
    public class AssetRepository : IAssetRepository
    {
        private readonly IExecuteProcedure _executeProcedure;
        public AssetRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }
        public async Task<Asset> GetAssetsFromDb(Guid tenantId, Guid userId)
        {
            // When tenantId is Guid.Empty the tenant parameter is passed as null instead of a Guid
            // string; the user id is always passed as a string.
            Dictionary<string, object> parameter = new()
            {
                { SQLConstants.TENANT_ID, (Guid.Empty.Equals(tenantId) ? null : Convert.ToString(tenantId)) },
                { SQLConstants.USER_ID, Convert.ToString(userId) }
            };

            var reportList = new List<ReportsFromDb>();
            var dashboardList = new List<ReportsFromDb>();
            var datasetList = new List<ReportsFromDb>();

            DataTable assetDt = await _executeProcedure.ExecuteReadProcedure(parameter, SQLConstants.USER_ASSET_DETAILS_SP);
            // With no rows the three lists stay empty, so the caller gets an Asset with empty
            // collections rather than null.
            if (assetDt.Rows.Count > 0)
            {
                foreach (DataRow row in assetDt.Rows)
                {
                    // Blank BindedDatasetId and ReportPages columns become null; a non-blank
                    // ReportPages value is parsed as a JSON array of dynamic objects, so malformed
                    // JSON throws here. The identity flags stay strings while the four permission
                    // columns become bools.
                    ReportsFromDb report = new()
                    {
                        TenantId = Guid.Parse(Convert.ToString(row["TenantId"])),
                        AssetId = Guid.Parse(Convert.ToString(row["AssetId"])),
                        AssetType = Convert.ToString(row["AssetType"]),
                        AssetName = Convert.ToString(row["AssetName"]),
                        EmbedUrl = Convert.ToString(row["EmbedUrl"]),
                        WebUrl = Convert.ToString(row["WebUrl"]),
                        DatasetId = Convert.ToString(row["DatasetId"]),
                        BindedDatasetId = Convert.ToString(row["BindedDatasetId"]).IsNullOrEmpty() ? null : Convert.ToString(row["BindedDatasetId"]),
                        ReportType = Convert.ToString(row["ReportType"]),
                        ReportPages = Convert.ToString(row["ReportPages"]).IsNullOrEmpty() ? null : JsonConvert.DeserializeObject<List<System.Dynamic.ExpandoObject>>(Convert.ToString(row["ReportPages"])),
                        IsEffectiveIdentityRolesRequired = Convert.ToString(row["IsEffectiveIdentityRolesRequired"]),
                        IsEffectiveIdentityRequired = Convert.ToString(row["IsEffectiveIdentityRequired"]),
                        CanView = Convert.ToBoolean(row["CanView"]),
                        CanCreate = Convert.ToBoolean(row["CanCreate"]),
                        CanEdit = Convert.ToBoolean(row["CanEdit"]),
                        CanExport = Convert.ToBoolean(row["CanExport"]),
                    };

                    // Rows whose type matches none of the three constants are dropped, and a
                    // dataset row is kept only when CanCreate is true.
                    if (MessageConstants.ASSET_TYPE_REPORT.Equals(report.AssetType))
                    {
                        reportList.Add(report);
                    }
                    else if (MessageConstants.ASSET_TYPE_DASHBOARD.Equals(report.AssetType))
                    {
                        dashboardList.Add(report);
                    }
                    else if (MessageConstants.ASSET_TYPE_DATASET.Equals(row["AssetType"]) && report.CanCreate)
                    {
                        datasetList.Add(report);
                    }
                }
            }

            return new Asset
            {
                Dashboards = dashboardList,
                Reports = reportList,
                Datasets = datasetList
            };
        }
    }
}
