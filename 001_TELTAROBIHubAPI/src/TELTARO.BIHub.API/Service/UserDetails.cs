/*
 * Reads one user's asset access and tenant profile directly from stored procedures. Each instance
 * is bound to a user id at construction and builds its own SQL connector and procedure executor,
 * and every query passes that id. AssetList, Asset and AssetWithRole all call the same user-asset
 * procedure, narrowed by tenant or by asset, and map its rows into different shapes;
 * GetTenantAndServicePrincipalProfile calls the service principal profile procedure. An empty
 * result is thrown as an HttpRequestException with a status code in AssetList and the profile
 * lookup, but returned as null by the two single-asset methods.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.IdentityModel.Tokens;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace TELTARO.BIHub.API.Service
{
    [ExcludeFromCodeCoverage]
    public class UserDetails : IUserDetails
    {
        /// <summary>
        /// Public field set by the constructor; GetUserId returns the same value.
        /// </summary>
        public Guid UserId;
        private readonly ExecuteProcedure _executeProcedure = null;
        private readonly SQLConnector _sqlConnector = null;
        /// <summary>
        /// Dependencies are created here rather than received, so each instance holds its own
        /// SQLConnector and ExecuteProcedure.
        /// </summary>
        public UserDetails(Guid userId)
        {
            UserId = userId;
            _sqlConnector = new SQLConnector();
            _executeProcedure = new ExecuteProcedure(_sqlConnector);
        }

        public async Task<List<AssetInfo>> AssetList(Guid tenantId)
        {
            List<AssetInfo> assets = new List<AssetInfo>();
            try
            {
                // Both ids are sent as lower-cased strings; an empty tenantId is passed as null.
                Dictionary<string, object> dictionaryParameter = new Dictionary<string, object>
                {
                    {SQLConstants.USER_ID,Convert.ToString(UserId).ToLower()},
                    {SQLConstants.TENANT_ID,tenantId.Equals(Guid.Empty) ? null : Convert.ToString(tenantId).ToLower()}
                };

                DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(dictionaryParameter, SQLConstants.USER_ASSET_DETAILS_SP);
                // Reading row 0 makes an empty result throw IndexOutOfRangeException, which the
                // catch below turns into 403 Forbidden; the row is not used otherwise.
                DataRow firstRow = dataTable.Rows[0];
                foreach (DataRow row in dataTable.Rows)
                {
                    // RlsRole is split on commas: "Sales,Finance" gives two roles and an empty
                    // column gives one empty string. Unlike ReportsFromDb, the identity flags
                    // become bools, DatasetId a nullable Guid, and ReportPages stays as raw JSON
                    // text.
                    AssetInfo assetDetails = new AssetInfo
                    {
                        AssetId = Guid.Parse(Convert.ToString(row["AssetId"])),
                        RlsRole = (Convert.ToString(row["RlsRole"])).Split(','),
                        CanEdit = Convert.ToBoolean(row["CanEdit"]),
                        CanCreate = Convert.ToBoolean(row["CanCreate"]),
                        AssetType = Convert.ToString(row["AssetType"]),
                        IsEffectiveIdentityRolesRequired = Convert.ToBoolean(row["IsEffectiveIdentityRolesRequired"]),
                        ReportType = Convert.ToString(row["ReportType"]),
                        DatasetId = Convert.ToString(row["DatasetId"]).IsNullOrEmpty() ? null : Guid.Parse(Convert.ToString(row["DatasetId"])),
                        BindedDatasetId = Convert.ToString(row["BindedDatasetId"]).IsNullOrEmpty() ? null : Convert.ToString(row["BindedDatasetId"]),
                        ReportPages = Convert.ToString(row["ReportPages"]),
                        IsEffectiveIdentityRequired = Convert.ToBoolean(row["IsEffectiveIdentityRequired"])
                    };
                    assets.Add(assetDetails);
                }
                return assets;
            }
            catch (IndexOutOfRangeException)
            {
                // Only an empty result reaches this catch; parse and cast errors from the mapping
                // propagate unchanged.
                throw new HttpRequestException(MessageConstants.USER_ASSET_NOT_FOUND, null, HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Returns null when the procedure gives no row for this user and asset.
        /// </summary>
        public async Task<ReportsFromDb> Asset(Guid assetId)
        {
            Dictionary<string, object> dictionaryParameter = new Dictionary<string, object>
            {
                {SQLConstants.USER_ID,Convert.ToString(UserId)},
                {SQLConstants.ASSET_ID,Convert.ToString(assetId)},
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(dictionaryParameter, SQLConstants.USER_ASSET_DETAILS_SP);
            ReportsFromDb assetDetails = new ReportsFromDb();
            if (dataTable.Rows.Count > 0)
            {
                // Every row writes into the same object, so if several rows come back the last
                // row's values are the ones returned.
                foreach (DataRow row in dataTable.Rows)
                {
                    assetDetails.AssetId = Guid.Parse(Convert.ToString(row["AssetId"]));
                    assetDetails.AssetName = Convert.ToString(row["AssetName"]);
                    assetDetails.AssetType = Convert.ToString(row["AssetType"]);
                    assetDetails.IsEffectiveIdentityRolesRequired = Convert.ToString(row["IsEffectiveIdentityRolesRequired"]);
                    assetDetails.ReportType = Convert.ToString(row["ReportType"]);
                    assetDetails.DatasetId = !Convert.ToString(row["DatasetId"]).IsNullOrEmpty() ? Convert.ToString(row["DatasetId"]) : null;
                    assetDetails.BindedDatasetId = Convert.ToString(row["BindedDatasetId"]).IsNullOrEmpty() ? null : Convert.ToString(row["BindedDatasetId"]);
                    assetDetails.ReportPages = Convert.ToString(row["ReportPages"]).IsNullOrEmpty() ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<List<System.Dynamic.ExpandoObject>>(Convert.ToString(row["ReportPages"]));
                    assetDetails.IsEffectiveIdentityRequired = Convert.ToString(row["IsEffectiveIdentityRequired"]);
                    assetDetails.CanView = Convert.ToBoolean(row["CanView"]);
                    assetDetails.CanCreate = Convert.ToBoolean(row["CanCreate"]);
                    assetDetails.CanEdit = Convert.ToBoolean(row["CanEdit"]);
                    assetDetails.CanExport = Convert.ToBoolean(row["CanExport"]);
                }
            }
            else
            {
                return null;
            }
            return assetDetails;
        }

        /// <summary>
        /// Same lookup as Asset, but shaped as AssetInfo, adding TenantId and the comma-split
        /// RlsRole and converting the identity flags to bools; returns null when there is no row.
        /// </summary>
        public async Task<AssetInfo> AssetWithRole(Guid assetId)
        {
            Dictionary<string, object> dictionaryParameter = new Dictionary<string, object>
            {
                {SQLConstants.USER_ID,Convert.ToString(UserId)},
                {SQLConstants.ASSET_ID,Convert.ToString(assetId)},
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(dictionaryParameter, SQLConstants.USER_ASSET_DETAILS_SP);
            AssetInfo assetDetails = new AssetInfo();
            if (dataTable.Rows.Count > 0)
            {
                // As in Asset, each row overwrites the previous one, so the last row wins.
                foreach (DataRow row in dataTable.Rows)
                {
                    assetDetails.AssetId = Guid.Parse(Convert.ToString(row["AssetId"]));
                    assetDetails.TenantId = Guid.Parse(Convert.ToString(row["TenantId"]));
                    assetDetails.AssetName = Convert.ToString(row["AssetName"]);
                    assetDetails.RlsRole = (Convert.ToString(row["RlsRole"])).Split(',');
                    assetDetails.CanEdit = Convert.ToBoolean(row["CanEdit"]);
                    assetDetails.CanCreate = Convert.ToBoolean(row["CanCreate"]);
                    assetDetails.CanExport = Convert.ToBoolean(row["CanExport"]);
                    assetDetails.AssetType = Convert.ToString(row["AssetType"]);
                    assetDetails.IsEffectiveIdentityRolesRequired = Convert.ToBoolean(row["IsEffectiveIdentityRolesRequired"]);
                    assetDetails.ReportType = Convert.ToString(row["ReportType"]);
                    assetDetails.DatasetId = Convert.ToString(row["DatasetId"]).IsNullOrEmpty() ? null : Guid.Parse(Convert.ToString(row["DatasetId"]));
                    assetDetails.BindedDatasetId = Convert.ToString(row["BindedDatasetId"]).IsNullOrEmpty() ? null : Convert.ToString(row["BindedDatasetId"]);
                    assetDetails.ReportPages = Convert.ToString(row["ReportPages"]);
                    assetDetails.IsEffectiveIdentityRequired = Convert.ToBoolean(row["IsEffectiveIdentityRequired"]);
                }
            }
            else
            {
                return null;
            }
            return assetDetails;
        }

        /// <summary>
        /// With an empty tenantId only the user id parameter is sent; in either case only the first
        /// row of the result is read.
        /// </summary>
        public async Task<TenantModel> GetTenantAndServicePrincipalProfile(Guid tenantId)
        {
            try
            {
                Dictionary<string, object> dictionaryParameter;
                if (!tenantId.Equals(Guid.Empty))
                {
                    dictionaryParameter = new Dictionary<string, object>
                    {
                        {SQLConstants.TENANT_ID,Convert.ToString(tenantId)},
                        {SQLConstants.USER_ID,Convert.ToString(UserId)}
                    };
                }
                else
                {
                    dictionaryParameter = new Dictionary<string, object>
                    {
                        {SQLConstants.USER_ID,Convert.ToString(UserId)}
                    };
                }
                DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(dictionaryParameter, SQLConstants.SERVICE_PRINCIPAL_PROFILE_SP);
                // TenantId and ServicePrincipalProfileId must hold Guid text; a blank value makes
                // Guid.Parse throw a FormatException, which the catch below does not handle.
                return new TenantModel
                {
                    ServicePrincipalProfileId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["ServicePrincipalProfileId"])),
                    TenantId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["TenantId"])),
                    TenantName = Convert.ToString(dataTable.Rows[0]["TenantName"])
                };
            }
            catch (IndexOutOfRangeException)
            {
                // No row means the user is unknown or not assigned to a tenant, reported as 404.
                throw new HttpRequestException(MessageConstants.INVALID_USER_OR_UNASSIGNED_USER, null, HttpStatusCode.NotFound);
            }
        }

        public Guid GetUserId()
        {
            return this.UserId;
        }

    }
}
