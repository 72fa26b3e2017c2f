/*
 * Holds the shared strings the data layer uses with SQL Server: schema-qualified stored procedure
 * names, statement-type values, one stored database value, the connection string, an error prefix
 * and procedure parameter names. Every member is a public static field, not a const, so any
 * assignment is seen by all readers in the process. SQLConnector reads CONNECTION_STRING,
 * SQL_ERROR and STATEMENT_TYPE. The instance constructor is empty and instances hold no state.
 */
namespace TELTARO.BIHub.API.Admin.Common
{
    public class SQLConstants
    {
        public SQLConstants()
        {

        }

        #region SQL stored procedures
        /// <summary>
        /// The names carry the schema and bracket quoting, so each one can be used directly as a
        /// stored procedure command text.
        /// </summary>
        public static string DELETE_WORKSPACE_SP = "[dbo].[UspDeleteWorkspace]";
        public static string REPORTSUBSCRIPTION_SP = "[dbo].[UspReportSubscriptionTable]";
        public static string USERS_SP = "[dbo].[UspUserTable]";
        public static string ADMIN_USERS_ASSET_DETAILS_SP = "[dbo].[UspAdminUserAssetDetails]";
        public static string ROLES_SP = "[dbo].[UspRoleTable]";
        public static string USER_ROLE_MAPPINGS_SP = "[dbo].[UspUserRoleMappingTable]";
        public static string BRANDING_SP = "[dbo].[UspBrandDetailsTable]";
        public static string TENANTS_SP = "[dbo].[UspTenantTable]";
        public static string DATASET_BIND_SP = "[dbo].[UspDatasetBindTable]";
        public static string ASSET_SP = "[dbo].[UspAssetTable]";
        public static string UPDATE_DYNAMIC_DATASET_ID_SP = "[dbo].[UspUpdateDynamicDatasetIdForAsset]";
        public static string ACTIVITY_LOG_SP = "[dbo].[UspActivityLogTable]";
        public static string THEME_DETAILS_SP = "[dbo].[UspThemeDetailsTable]";
        public static string CLEAN_UP_SP = "[dbo].[UspCleanup]";
        public static string USER_TENANT_SP = "[dbo].[UspUserTenantTable]";
        public static string TENANT_LEVEL_USER_SP = "[dbo].[UspTenantLevelAccess]";
        public static string SERVICE_PRINCIPAL_PROFILE_SP = "[dbo].[UspServicePrincipalProfile]";
        public static string USER_ASSET_DETAILS = "[dbo].[UspUserAssetDetails]";
        public static string GROUP_DETAILS_SP = "[dbo].[UspGroupsDetails]";
        public static string USER_GROUP_OPERATION_SP = "[dbo].[UspUserGroupOperation]";
        public static string ASSET_GROUP_OPERATION_SP = "[dbo].[UspAssetGroupOperation]";
        #endregion

        #region SQL query types
        public static string INSERT = "Insert";
        public static string SELECT = "Select";
        public static string UPDATE = "Update";
        public static string DELETE = "Delete";
        public static string TRUNCATE = "Truncate";
        #endregion

        #region Values in database
        public static string VIEWER_ROLE = "Viewer";
        #endregion

        #region Parameters
        /// <summary>
        /// Each SQLConnector method reads this field every time it opens a connection. Because the
        /// field is static and assignable, a value set at runtime applies to every later call.
        /// </summary>
        public static string CONNECTION_STRING = "";
        public static string SQL_ERROR = "SQLERROR: ";
        /// <summary>
        /// SQLConnector looks up this exact name on the command, so the parameter name must match
        /// it character for character.
        /// </summary>
        public static string STATEMENT_TYPE = "@StatementType";
        public static string ROLE_NAME = "@RoleName";
        public static string TENANT_ID = "@TenantId";
        public static string ROLE_ID = "@RoleId";
        public static string ASSET_ID = "@AssetId";
        public static string RLS_ROLE = "@RlsRole";
        public static string USER_ID = "@UserId";
        public static string TENANT_USERS = "@TenantUsers";
        public static string REFRESHED_ASSETS = "@Assets";
        /// <summary>
        /// Unlike its neighbours, this value has no '@' prefix.
        /// </summary>
        public static string TENANT_LEVEL_ROLE = "TenantLevelRole";
        public static string THEME_ID = "@ThemeId";
        public static string THEME_NAME = "@Name";
        public static string THEME_OBJECT = "@Object";
        public static string THEME_ID_TABLE = "@ThemeIdType";
        public static string GROUP_ID = "@GroupId";
        public static string DISPLAY_NAME = "@DisplayName";
        public static string DESCRIPTION = "@Description";
        public static string USER_GROUP_LIST = "@UserGroupList";
        public static string ASSET_GROUP_LIST = "@AssetGroupList";
        public static string ASSET_GROUP_ROLE_LIST = "@AssetGroupRoleList";
        #endregion
    }
}
