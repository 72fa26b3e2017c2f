/*
 * Loads one user's asset permissions and tenant profile from SQL stored procedures and maps the
 * returned rows into model objects. Each method builds a parameter dictionary keyed by
 * SQLConstants names, with ids converted to strings. It passes the dictionary to an
 * ExecuteProcedure built from the shared Keyvault, then reads the DataTable that comes back.
 * AssetList, Asset and AssetWithRole all call the same user-asset procedure; they differ in
 * whether an asset id is sent and which columns they map. An empty result becomes either a null
 * return or an HttpRequestException carrying a status code.
 */
using TELTARO.BIHub.EmailService.Constants;
using TELTARO.BIHub.EmailService.Interface;
using TELTARO.BIHub.EmailService.Models;
using Newtonsoft.Json;
using System.Data;
using System.Dynamic;
using System.Net;

namespace TELTARO.BIHub.EmailService.Services
{
    /// <summary>
    /// This class is used to get user specific values from database or ad
    /// </summary>
    public class UserDetails : IUserDetails
    {
        /// <summary>
        /// Set once in the constructor and sent as a string in every query this class makes.
        /// </summary>
        public Guid _userId { get; private set; }
        private Keyvault _keyvault;
        private readonly IExecuteProcedure _executeProcedure;

        /// <summary>
        /// Creates the user details for the given user
        /// </summary>
        public UserDetails(Guid userId, Keyvault keyvault)
        {
            _userId = userId;
            _keyvault = keyvault;
            // Each UserDetails creates its own ExecuteProcedure over the same Keyvault it was
            // given.
            _executeProcedure = new ExecuteProcedure(_keyvault);
        }

        /// <summary>
        /// Get all asset details of the user
        /// </summary>
        /// <returns>List of assets</returns>
        public async Task<List<AssetInfo>?> AssetList()
        {
            // Only the user id is sent here, whereas Asset and AssetWithRole also send an asset id
            // to the same procedure.
            Dictionary<string, object> parameterList = new Dictionary<string, object> { { SQLConstants.USER_ID, Convert.ToString(_userId) } };
            DataTable dataTable = (await _executeProcedure.ExecuteReadProcedure(parameterList, SQLConstants.USER_ASSET_DETAILS));
            List<AssetInfo>? assets = new List<AssetInfo>();
            try
            {
                // firstRow is never used afterwards; indexing row 0 of an empty table throws
                // IndexOutOfRangeException, which the catch below turns into a 403.
                DataRow? firstRow = dataTable.Rows[0];
                foreach (DataRow row in dataTable.Rows)
                {
                    // RlsRole splits on commas, so "A,B" gives ["A","B"] and an empty or DBNull
                    // value gives [""]. A malformed AssetId makes Guid.Parse throw
                    // FormatException, which is not caught here.
                    AssetInfo assetValues = new AssetInfo
                    {
                        AssetId = Guid.Parse(Convert.ToString(row["AssetId"])),
                        RlsRole = Convert.ToString(row["RlsRole"]).Split(","),
                        CanEdit = Convert.ToBoolean(row["CanEdit"]),
                        CanCreate = Convert.ToBoolean(row["CanCreate"]),
                        AssetType = Convert.ToString(row["AssetType"]),
                        IsEffectiveIdentityRolesRequired = Convert.ToBoolean(row["IsEffectiveIdentityRolesRequired"]),
                        ReportType = Convert.ToString(row["ReportType"]),
                        DatasetId = string.IsNullOrEmpty(Convert.ToString(row["DatasetId"])) ? null : Guid.Parse(Convert.ToString(row["DatasetId"])),
                        ReportPages = Convert.ToString(row["ReportPages"]),
                        IsEffectiveIdentityRequired = Convert.ToBoolean(row["IsEffectiveIdentityRequired"]),
                    };

                    assets.Add(assetValues);
                }
                return assets;

            }
            catch (IndexOutOfRangeException)
            {
                // Raised only for an empty result, reporting it as Forbidden with the no-tenant
                // message.
                throw new HttpRequestException(Constants.MessageConstants.USER_ASSIGNED_NO_TENANT, null, HttpStatusCode.Forbidden);
            }
            
        }

        /// <summary>
        /// Get selected asset details
        /// </summary>
        /// <param name="assetId"></param>
        /// <returns></returns>
        public async Task<ReportsFromDb?> Asset(Guid assetId)
        {
            Dictionary<string, object> parameterList = new Dictionary<string, object> { { SQLConstants.USER_ID, Convert.ToString(_userId) }, { SQLConstants.ASSET_ID, Convert.ToString(assetId) } };
            DataTable dataTable = (await _executeProcedure.ExecuteReadProcedure(parameterList, SQLConstants.USER_ASSET_DETAILS));
            ReportsFromDb reportValues = new ReportsFromDb();
            // An empty result returns null instead of throwing, unlike AssetList.
            if (dataTable.Rows.Count > 0)
            {
                // Every row writes into the same object, so with several rows the values of the
                // last row win.
                foreach (DataRow row in dataTable.Rows)
                {
                    reportValues.AssetId = Guid.Parse(Convert.ToString(row["AssetId"]));
                    reportValues.TenantId = Guid.Parse(Convert.ToString(row["TenantId"]));
                    reportValues.AssetName = Convert.ToString(row["AssetName"]);
                    reportValues.AssetType = Convert.ToString(row["AssetType"]);
                    // The identity flags are kept as their string form here, while AssetWithRole
                    // converts them to bool.
                    reportValues.IsEffectiveIdentityRolesRequired = Convert.ToString(row["IsEffectiveIdentityRolesRequired"]);
                    reportValues.ReportType = Convert.ToString(row["ReportType"]);
                    // DatasetId stays a string here but becomes a Guid in AssetWithRole; empty or
                    // DBNull maps to null.
                    reportValues.DatasetId = string.IsNullOrEmpty(Convert.ToString(row["DatasetId"])) ? null : Convert.ToString(row["DatasetId"]);
                    // ReportPages text is parsed as a JSON array, so '[{"name":"p1"}]' yields one
                    // ExpandoObject with a name property. Empty text gives null, and invalid JSON
                    // throws from the deserializer.
                    reportValues.ReportPages = string.IsNullOrEmpty(Convert.ToString(row["ReportPages"])) ? null : JsonConvert.DeserializeObject<List<ExpandoObject>>(Convert.ToString(row["ReportPages"]));
                    reportValues.IsEffectiveIdentityRequired = Convert.ToString(row["IsEffectiveIdentityRequired"]);
                }

            }
            else
            {
                return null;
            }
            return reportValues;
           
        }
        
        public async Task<AssetInfo?> AssetWithRole(Guid assetId)
        {
            Dictionary<string, object> parameterList = new Dictionary<string, object> { { SQLConstants.USER_ID, Convert.ToString(_userId) }, { SQLConstants.ASSET_ID, Convert.ToString(assetId) } };
            DataTable dataTable = (await _executeProcedure.ExecuteReadProcedure(parameterList, SQLConstants.USER_ASSET_DETAILS));
            // Maps the AssetList columns plus TenantId, AssetName and CanExport, but keeps
            // ReportPages as raw text.
            AssetInfo reportValues = new AssetInfo();
            if (dataTable.Rows.Count > 0)
            {
                // As in Asset, repeated rows overwrite each other and the last one is returned.
                foreach (DataRow row in dataTable.Rows)
                {
                    reportValues.AssetId = Guid.Parse(Convert.ToString(row["AssetId"]));
                    reportValues.TenantId = Guid.Parse(Convert.ToString(row["TenantId"]));
                    reportValues.AssetName = Convert.ToString(row["AssetName"]);
                    reportValues.RlsRole = Convert.ToString(row["RlsRole"]).Split(",");
                    reportValues.CanEdit = Convert.ToBoolean(row["CanEdit"]);
                    reportValues.CanCreate = Convert.ToBoolean(row["CanCreate"]);
                    reportValues.CanExport = Convert.ToBoolean(row["CanExport"]);
                    reportValues.AssetType = Convert.ToString(row["AssetType"]);
                    reportValues.IsEffectiveIdentityRolesRequired = Convert.ToBoolean(row["IsEffectiveIdentityRolesRequired"]);
                    reportValues.ReportType = Convert.ToString(row["ReportType"]);
                    reportValues.DatasetId = string.IsNullOrEmpty(Convert.ToString(row["DatasetId"])) ? null : Guid.Parse(Convert.ToString(row["DatasetId"]));
                    reportValues.ReportPages = Convert.ToString(row["ReportPages"]);
                    reportValues.IsEffectiveIdentityRequired = Convert.ToBoolean(row["IsEffectiveIdentityRequired"]);
                }

            }
            else
            {
                return null;
            }
            return reportValues;
           
        }
        /// <summary>
        /// tenantId defaults to Guid.Empty, which this method treats as "no tenant given".
        /// </summary>
        public async Task<TenantModel?> GetTenantAndServicePrincipalProfile(Guid tenantId = default)
        {
            try
            {
                Dictionary<string, object> parameterList = null;
                // A real tenant id is sent along with the user id; otherwise only the user id goes
                // to the procedure.
                if (!tenantId.Equals(Guid.Empty))
                {
                    parameterList = new Dictionary<string, object> { { SQLConstants.TENANT_ID, Convert.ToString(tenantId) }, { SQLConstants.USER_ID, Convert.ToString(_userId) } };
                }
                else
                {
                    parameterList = new Dictionary<string, object> { { SQLConstants.USER_ID, Convert.ToString(_userId) } };
                }
                // Only the first row of the result is read; any further rows are ignored.
                DataTable dataTable = (await _executeProcedure.ExecuteReadProcedure(parameterList, SQLConstants.SERVICE_PRINCIPAL_PROFILE_SP));
                return new TenantModel
                {
                    ServicePrincipalProfileId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["ServicePrincipalProfileId"])),
                    TenantId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["TenantId"])),
                    TenantName = Convert.ToString(dataTable.Rows[0]["TenantName"]),
                };
            }
            catch (IndexOutOfRangeException)
            {
                // An empty result reaches this catch through Rows[0] and is reported as NotFound.
                throw new HttpRequestException(Constants.MessageConstants.INVALID_USER_OR_UNASSIGNED_USER, null, HttpStatusCode.NotFound);
            }
        }

    }
}
