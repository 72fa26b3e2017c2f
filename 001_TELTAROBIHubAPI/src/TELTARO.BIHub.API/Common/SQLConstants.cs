/*
 * Extends the Admin API's SQL constants with the stored procedure and parameter names of the user
 * API. Because the class derives from the Admin class, inherited members such as CONNECTION_STRING
 * and USER_ASSET_DETAILS can also be reached through this type. Values in brackets are
 * schema-qualified procedure names, and values starting with @ are SQL parameter names. Each must
 * match its database declaration exactly, since a mismatch only shows when the command runs.
 */
namespace TELTARO.BIHub.API.Common
{
    /// <summary>
    /// The Admin API's SQL constants, with the procedures and parameters that only the user API and the email service use.
    /// </summary>
    public class SQLConstants : TELTARO.BIHub.API.Admin.Common.SQLConstants
    {
        #region SQL stored procedures
        /// <summary>
        /// These copy the inherited Admin values when the type initializes, so a later reassignment
        /// of the base field does not change them.
        /// </summary>
        public static string USER_ASSET_DETAILS_SP = USER_ASSET_DETAILS;
        public static string ROLE_SP = ROLES_SP;
        public static string BOOKMARK_SP = "[dbo].[UspReportBookmarkTable]";
        public static string DELETE_ASSET_SP = "[dbo].[UspDeleteAsset]";
        public static string EXPORT_HISTORY_SP = "[dbo].[UspExportHistoryTable]";
        public static string USER_DETAILS_SP = "[dbo].[UspUserDetails]";
        /// <summary>
        /// This procedure name carries no _SP suffix, unlike the others in this region.
        /// </summary>
        public static string USER_PREFERENCES = "[dbo].[UspUserPreferences]";
        #endregion

        #region SQL parameters
        public static string ASSET_NAME = "@AssetName";
        public static string ASSET_TYPE = "@AssetType";
        public static string DATASET_ID = "@DatasetId";
        public static string EMBED_URL = "@EmbedUrl";
        public static string WEB_URL = "@WebUrl";
        public static string REPORT_TYPE = "@ReportType";
        public static string REPORT_PAGES = "@ReportPages";
        public static string REPORT_ID = "@ReportId";
        public static string REPORT_NAME = "@ReportName";
        public static string IS_EFFECTIVE_IDENTITY_REQUIRED = "@IsEffectiveIdentityRequired";
        public static string IS_EFFECTIVE_IDENTITY_ROLES_REQUIRED = "@IsEffectiveIdentityRolesRequired";
        public static string ROLES_SUPPORTED = "@RolesSupported";
        public static string REPORT_BOOKMARK_ID = "@ReportBookmarkId";
        public static string REPORT_BOOKMARK_TYPE = "@Type";
        public static string REPORT_DISPLAY_NAME = "@DisplayName";
        public static string MODIFIED_BY_USER_ID = "@ModifiedByUserId";
        public static string BOOKMARK_STATE = "@BookmarkState";
        public static string REPORT_SUBSCRIPTION_ID = "@ReportSubscriptionId";
        public static string CREATED_BY_USER_ID = "@CreatedByUserId";
        public static string CREATED_BY_USER_NAME = "@CreatedByUserName";
        public static string SUBSCRIPTION_NAME = "@SubscriptionName";
        public static string SUBJECT = "@Subject";
        public static string CONTENT = "@Content";
        public static string SUBSCRIBERS = "@Subscribers";
        public static string SCHEDULE = "@Schedule";
        public static string IS_ACTIVE = "@IsActive";
        public static string REPORT_PAGE_NAME = "@ReportPageName";
        public static string REPORT_SUBSCRIPTION_START_DATE = "@StartDateTime";
        public static string REPORT_SUBSCRIPTION_END_DATE = "@EndDateTime";
        public static string TIME_ZONE = "@TimeZone";
        public static string EXPORT_ID = "@ExportId";
        public static string EXPORT_FORMAT = "@ExportFormat";
        public static string EXPORT_RESULT = "@ExportResult";
        public static string PAGE_NAME = "@PageName";
        public static string VISUAL_NAME = "@VisualName";
        public static string BLOB_URL = "@BlobUrl";
        public static string USER_PREFERENCE = "@UserPreference";
        #endregion
    }
}
