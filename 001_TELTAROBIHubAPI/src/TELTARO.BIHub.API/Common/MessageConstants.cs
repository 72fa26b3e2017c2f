/*
 * Holds the API's shared text as public static readonly strings. These cover user-facing error and
 * success messages, permission and role keywords, asset and status words, and method-plus-route
 * operation keys with matching descriptions. They also include export kinds and a claim key. No
 * logic runs here, and every value is fixed when the type is initialized. Because the fields are
 * static readonly rather than const, they cannot be used as attribute arguments or switch case
 * labels.
 */
namespace TELTARO.BIHub.API.Common
{
    /// <summary>
    /// Static, so it is never instantiated; fields are read as MessageConstants.NAME and cannot be
    /// reassigned after type initialization.
    /// </summary>
    public static class MessageConstants
    {
        /// <summary>
        /// Most strings from here on are whole sentences returned or logged as they stand, so
        /// rewording one changes what clients see.
        /// </summary>
        public static readonly string INVALID_USER_OR_UNASSIGNED_USER = "Either user does not exist or no asset is assigned to the user";
        public static readonly string USER_ASSIGNED_NO_TENANT = "User is not part of any tenant";
        public static readonly string USER_ASSET_NOT_FOUND = "User doesn't have asset assigned.";
        public static readonly string BOOKMARK_ALREADY_EXIST = "Bookmark's display name already exists.";
        public static readonly string REPORTID_NOT_EXIST = "Report id does not exist";
        public static readonly string INSUFFICIENT_ACCESS = "User doesn't have enough access to perform this operation.";
        public static readonly string REPORTID_NOT_EXIST_OR_NO_ACCESS = "Either report id does not exist or User does not have access on the report";
        /// <summary>
        /// Ends with 'with id' and no trailing space or id, so a caller that wants the id shown
        /// must append it.
        /// </summary>
        public static readonly string BOOKMARKID_NOT_EXIST = "Either bookmark does not exist or User does not have access on the bookmark with id";
        public static readonly string BOOKMARK_CREATION_SUCCESS = "Bookmark created successfully";
        public static readonly string INVALID_REPORTID_OR_BOOKMARKID_FOUND = "Invalid Report id/Bookmark id found while fetching bookmark details from the report";
        public static readonly string INTERNAL_SERVER_ERROR = "Internal server error";
        /// <summary>
        /// The NO_USER_CAN_* messages cover one action each; keep the create, view, update and
        /// delete variants in step when rewording one.
        /// </summary>
        public static readonly string NO_USER_CAN_CREATE_BOOKMARK = "Either report does not exist or User don't have access to create a bookmark";
        public static readonly string NO_USER_CAN_VIEW_BOOKMARK = "User don't have access to view a bookmark";
        public static readonly string BOOKMARK_UPDATION_SUCCESS = "Bookmark successfully updated";
        public static readonly string BOOKMARK_DELETION_SUCCESS = "Bookmark successfully deleted";
        public static readonly string NO_USER_CAN_UPDATE_BOOKMARK = "User don't have access to update a bookmark";
        public static readonly string NO_USER_CAN_DELETE_BOOKMARK = "User don't have access to delete a bookmark";


        /// <summary>
        /// Subscription messages mirror the bookmark set: one not-found-or-no-access message plus
        /// one per create, view, update and delete action.
        /// </summary>
        public static readonly string REPORTSUBSCRIPTIONID_NOT_EXIST_OR_NO_ACCESS = "Report Subscription id does not exist or User does not have access on the subscription or respective report";
        public static readonly string NO_USER_CAN_CREATE_REPORT_SUBSCRIPTION = "User don't have access on the report to create a subscription";
        public static readonly string NO_USER_CAN_VIEW_REPORT_SUBSCRIPTION = "User don't have access on the report to view the subscription";
        public static readonly string NO_USER_CAN_UPDATE_REPORT_SUBSCRIPTION = "User don't have access on the report to update the subscription";
        public static readonly string NO_USER_CAN_DELETE_REPORT_SUBSCRIPTION = "User don't have access on the report to delete the subscription";

        /// <summary>
        /// Short PascalCase keywords rather than messages; spelling and case matter wherever they
        /// are compared with stored values.
        /// </summary>
        public static readonly string CAN_CREATE = "CanCreate";
        public static readonly string CAN_VIEW = "CanView";
        public static readonly string CAN_EDIT = "CanEdit";
        /// <summary>
        /// Role keywords. Exporter breaks the upper-case naming of its neighbours but is used the
        /// same way, by its exact text.
        /// </summary>
        public static readonly string VIEWER = "Viewer";
        public static readonly string CONTRIBUTOR = "Contributor";
        public static readonly string Exporter = "Exporter";
        public static readonly string OWNER = "Owner";
        /// <summary>
        /// A single field name rather than a message, kept here so its spelling is defined once.
        /// </summary>
        public static readonly string MODIFIEDBYUSERID = "ModifiedByUserId";
        /// <summary>
        /// Lower-case, unlike the neighbouring keywords; an ordinal comparison against 'Shared'
        /// would not match it.
        /// </summary>
        public static readonly string SHARED = "shared";
        public static readonly string DATA_NOT_INSERTED = "Data not inserted into table";
        public static readonly string DATA_NOT_UPDATED = "Data not updated";
        public static readonly string DATA_NOT_DELETED = "Data not deleted";
        public static readonly string SUBSCRIPTION_MISSING = "Subscription not found";
        public static readonly string REPORT_SUBSCRIPTION_UPDATED = "Succesfully updated Subscription";
        public static readonly string REPORT_SUBSCRIPTION_DELETED = "Succesfully deleted Subscription";

        /// <summary>
        /// Export and download messages; EXPORT_STATUS is the one that tells the user to retry
        /// later.
        /// </summary>
        public static readonly string USER_NOT_FOUND = "User not registered!";
        public static readonly string INVALID_EXPORT = "Invalid export Type";
        public static readonly string SOMETHING_WRONG = "Something wrong";
        public static readonly string DOWNLOAD_FAILED = "Download failed";
        public static readonly string EXPORT_STATUS = "Export in progress. Please try after some time.";
        /// <summary>
        /// Status words compared by exact text, so 'Completed' and 'completed' are different values
        /// under an ordinal comparison.
        /// </summary>
        public static readonly string COMPLETED = "Completed";
        public static readonly string FAILED = "Failed";
        public static readonly string DOWNLOADED = "Downloaded";
        public static readonly string STARTED = "Started";
        public static readonly string UNAUTHORIZED_ACCESS = "User does not have any authorization";
        /// <summary>
        /// Asset type names in singular PascalCase; compare against these rather than retyping the
        /// literals.
        /// </summary>
        public static readonly string ASSET_TYPE_REPORT = "Report";
        public static readonly string ASSET_TYPE_DATASET = "Dataset";
        public static readonly string ASSET_TYPE_DASHBOARD = "Dashboard";

        /// <summary>
        /// SOMETHING_WENT_WRONG and SOMETHING_WRONG above are distinct strings, so pick the one the
        /// receiving code expects.
        /// </summary>
        public static readonly string SOMETHING_WENT_WRONG = "Something went wrong";
        public static readonly string INSUFFICIENT_CREATE_PERMISSION = "User does not have create/delete access";

        /// <summary>
        /// INVALID_DASHBOARD_ID and the last message here end in 'with id' for the caller to append
        /// the id; INVALID_DASHBOARD is already a complete sentence.
        /// </summary>
        public static readonly string INVALID_DASHBOARD_ID = "Dashboard doesn't exist with id";
        public static readonly string DASHBOARD_DELETION_SUCCESS = "Dashboard successfully deleted";
        public static readonly string INVALID_DASHBOARD = "Invalid dashboard id provided";
        public static readonly string INVALID_DASHBOARD_OR_INSUFFICIENT_PERMISSION = "Either dashboard does not exist or User does not have access on dashboard with id";

        /// <summary>
        /// Same pattern as the dashboard group, plus one message for missing permission on a
        /// specific dataset id.
        /// </summary>
        public static readonly string INVALID_DATASET_ID = "Dataset doesn't exist with id";
        public static readonly string DATASET_DELETION_SUCCESS = "Dataset successfully deleted";
        public static readonly string INVALID_DATASET = "Invalid dataset id provided";
        public static readonly string INVALID_DATASET_OR_INSUFFICIENT_PERMISSION = "Either dataset does not exist or User does not have appropriate access on dataset with id";
        public static readonly string INSUFFICIENT_DATASET_CREATE_PERMISSION = "User does not have permission on this dataset with id";

        /// <summary>
        /// REPORT_ALREADY_EXISTS and INVALID_REPORT_ID also end in 'with id' and expect the id
        /// appended.
        /// </summary>
        public static readonly string REPORT_ALREADY_EXISTS = "Report already exists with id";
        public static readonly string REPORT_DELETION_SUCCESS = "Report successfully deleted";
        public static readonly string INVALID_REPORT_ID = "Report doesn't exist with id";
        public static readonly string INVALID_REPORT_OR_INSUFFICIENT_PERMISSION = "Either report does not exist or User does not have access on report";
        public static readonly string INVALID_SCHEDULE = "Schedule is not a valid cron expression, subscription cannot be created.";
        /// <summary>
        /// Starts with a space and 'are', so it is a suffix. For example, "x, y" + INVALID_EMAIL
        /// gives "x, y are invalid Email Address, subscription cannot be created."
        /// </summary>
        public static readonly string INVALID_EMAIL = " are invalid Email Address, subscription cannot be created.";
        public static readonly string INVALID_SUBSCRIPTION_NAME = "Subscription name cannot be null or empty!";
        public static readonly string INVALID_SUBSCRIBERS_NAME = "Subscribers cannot be null or empty!";
        public static readonly string REPORT_SAVE_SUCCESS = "Report saved successfully.";

        /// <summary>
        /// Lower-case filter keywords; they differ from the PascalCase report type names below, so
        /// the two sets are not interchangeable.
        /// </summary>
        public static readonly string ALL = "all";
        public static readonly string REPORT = "report";
        public static readonly string PAGINATED = "paginated";

        public static readonly string POWER_BI_REPORT = "PowerBIReport";
        public static readonly string PAGINATED_REPORT = "PaginatedReport";
        public static readonly string INSUFFICIENT_RLS_ROLES = "User has access to Reports with RLS enabled but no RLS role has been assigned. Please contact Admin to assign RLS roles.";

        /// <summary>
        /// Mail outcome messages; ALL_MAIL_SEND_SUCCESS is for the case where every attempt
        /// succeeded.
        /// </summary>
        public static readonly string MAIL_SEND_SUCCESS = "Mail sent successfully";
        public static readonly string MAIL_SEND_FAILED = "Failed to send mail";
        public static readonly string ALL_MAIL_SEND_SUCCESS = "All mail attempts succeeded";

        /// <summary>
        /// Operation keys, each an HTTP method, a slash and a route. Placeholders such as {themeId}
        /// stay literal braces and are never filled in here. Each key has a description with the
        /// same name plus _MESSAGE further down.
        /// </summary>
        public static readonly string GET_USER_DETAILS = "GET/userDetail";
        public static readonly string GET_BRANDING = "GET/branding";
        public static readonly string GET_THEMES = "GET/themes";
        public static readonly string GET_THEME = "GET/themes/{themeId}";
        public static readonly string GET_REPORT_SUBSCRIPTION = "GET/reportSubscription";
        public static readonly string POST_REPORT_SUBSCRIPTION = "POST/reportSubscription";
        /// <summary>
        /// The PUT and DELETE values spell the segment 'reportSubcription', unlike the GET and POST
        /// values, so code matching on them must use these strings exactly as written.
        /// </summary>
        public static readonly string PUT_REPORT_SUBSCRIPTION = "PUT/reportSubcription/{reportSubscriptionId}";
        public static readonly string DELETE_REPORT_SUBSCRIPTION = "DELETE/reportSubcription/{reportSubscriptionId}";
        /// <summary>
        /// The first segment is TRIGGER, not an HTTP method, so this key does not follow the
        /// method/route form of its neighbours.
        /// </summary>
        public static readonly string TRIGGER_REPORT_SUBSCRIPTION_FUNCTION = "TRIGGER/FunctionApp";

        public static readonly string POST_REPORT_EMBED_TOKEN = "POST/reports/generateEmbedToken";
        public static readonly string POST_DASHBOARD_EMBED_TOKEN = "POST/dashboards/generateEmbedToken";
        public static readonly string POST_REPORT_DATASET_EMBED_TOKEN = "POST/datasets/generateEmbedTokenForCreate";
        public static readonly string POST_ASSETS_EMBED_TOKEN = "POST/assetsWithEmbedToken";

        /// <summary>
        /// Bookmark routes sit under one report, so each carries {reportId}, and the
        /// single-bookmark ones also carry {bookmarkId}.
        /// </summary>
        public static readonly string GET_REPORT_BOOKMARKS = "GET/report/{reportId}/bookmarks";
        public static readonly string GET_REPORT_BOOKMARK = "GET/report/{reportId}/bookmarks/{bookmarkId}";
        public static readonly string POST_REPORT_BOOKMARK = "POST/report/{reportId}/bookmarks";
        public static readonly string PUT_REPORT_BOOKMARK = "PUT/report/{reportId}/bookmarks/{bookmarkId}";
        public static readonly string DELETE_REPORT_BOOKMARK = "DELETE/report/{reportId}/bookmarks/{bookmarkId}";

        public static readonly string GET_ASSETS = "GET/assets";

        public static readonly string GET_REPORTS = "GET/reports";
        /// <summary>
        /// GET_REPORT, POST_REPORT_CLONE and DELETE_REPORT share the same route text, so only the
        /// method prefix tells them apart.
        /// </summary>
        public static readonly string GET_REPORT = "GET/reports/{reportId}";
        public static readonly string POST_REPORT_CLONE = "POST/reports/{reportId}";
        public static readonly string POST_REPORT_SAVE = "POST/reports/{reportId}/save";
        public static readonly string DELETE_REPORT = "DELETE/reports/{reportId}";

        public static readonly string GET_DASHBOARDS = "GET/dashboards";
        /// <summary>
        /// GET_DASHBOARD and DELETE_DASHBOARD, like the dataset pair below, differ only by the
        /// method prefix.
        /// </summary>
        public static readonly string GET_DASHBOARD = "GET/dashboards/{dashboardId}";
        public static readonly string DELETE_DASHBOARD = "DELETE/dashboards/{dashboardId}";

        public static readonly string GET_DATASETS = "GET/datasets";
        public static readonly string GET_DATASET = "GET/datasets/{datasetId}";
        public static readonly string DELETE_DATASET = "DELETE/datasets/{datasetId}";
        

        /// <summary>
        /// Descriptions paired by name with the keys above, for example GET_THEME with
        /// GET_THEME_MESSAGE.
        /// </summary>
        public static readonly string GET_USER_DETAILS_MESSAGE = "Fetch user details";
        public static readonly string GET_BRANDING_MESSAGE = "Fetch branding details";
        public static readonly string GET_THEMES_MESSAGE = "Fetch all themes";
        public static readonly string GET_THEME_MESSAGE = "Fetch theme";
        public static readonly string GET_REPORT_SUBSCRIPTION_MESSAGE = "Fetch report subscriptions";
        public static readonly string POST_REPORT_SUBSCRIPTION_MESSAGE = "Report subscription creation";
        /// <summary>
        /// The trigger key is the only one with both a success and a failure description.
        /// </summary>
        public static readonly string TRIGGER_REPORT_SUBSCRIPTION_FUNCTION_MESSAGE = "Trigger FunctionApp Successfully";
        public static readonly string TRIGGER_REPORT_SUBSCRIPTION_FUNCTION_FAILED_MESSAGE = "Failed to Trigger function app to send email now";
        public static readonly string PUT_REPORT_SUBSCRIPTION_MESSAGE = "Modify report subscription";
        public static readonly string DELETE_REPORT_SUBSCRIPTION_MESSAGE = "Report subscription deletion";

        public static readonly string POST_REPORT_EMBED_TOKEN_MESSAGE = "Report embed token generation";
        public static readonly string POST_DASHBOARD_EMBED_TOKEN_MESSAGE = "Dashboard embed token generation";
        public static readonly string POST_REPORT_DATASET_EMBED_TOKEN_MESSAGE = "Dataset embed token generation";
        public static readonly string POST_ASSETS_EMBED_TOKEN_MESSAGE = "Assets embed token generation";

        public static readonly string GET_REPORT_BOOKMARKS_MESSAGE = "Fetch all report bookmarks";
        public static readonly string GET_REPORT_BOOKMARK_MESSAGE = "Fetch report bookmark";
        public static readonly string POST_REPORT_BOOKMARK_MESSAGE = "Report bookmark creation";
        public static readonly string PUT_REPORT_BOOKMARK_MESSAGE = "Report bookmark modification";
        public static readonly string DELETE_REPORT_BOOKMARK_MESSAGE = "Report bookmark deletion";

        public static readonly string GET_ASSETS_MESSAGE = "Fetch user assets";

        public static readonly string GET_REPORTS_MESSAGE = "Fetch user reports";
        public static readonly string GET_REPORT_MESSAGE = "Fetch user report";
        public static readonly string POST_REPORT_CLONE_MESSAGE = "Clone report";
        public static readonly string POST_REPORT_SAVE_MESSAGE = "Save Report";
        public static readonly string DELETE_REPORT_MESSAGE = "Delete report";

        public static readonly string GET_DASHBOARDS_MESSAGE = "Fetch user dashboards";
        public static readonly string GET_DASHBOARD_MESSAGE = "Fetch user dashboard";
        public static readonly string DELETE_DASHBOARD_MESSAGE = "Delete user dashboards";

        public static readonly string GET_DATASETS_MESSAGE = "Fetch user datasets";
        public static readonly string GET_DATASET_MESSAGE = "Fetch user dataset";
        public static readonly string DELETE_DATASET_MESSAGE = "Delete user dataset";

        /// <summary>
        /// Export kind keywords, compared by exact text.
        /// </summary>
        public static readonly string EXPORT_VISUAL = "Visual";
        public static readonly string EXPORT_PAGE = "Page";

        /// <summary>
        /// These names start with GET but the values start with POST; consumers see and match the
        /// value.
        /// </summary>
        public static readonly string GET_EXPORT_STATUS = "POST/exportStatus";
        public static readonly string GET_EXPORT_ID = "POST/export";
        public static readonly string GET_EXPORTED_REPORT = "POST/downloadFile";
        public static readonly string GET_EXPORT_STATUS_MESSAGE = "Fetch export status";
        public static readonly string GET_EXPORT_ID_MESSAGE = "Fetch export ID";
        public static readonly string GET_EXPORTED_REPORT_MESSAGE = "Fetch exported report";

        /// <summary>
        /// A full URI string rather than a short name, so any lookup keyed on it must match the
        /// whole text exactly.
        /// </summary>
        public static readonly string OBJECT_ID_TOKEN_KEY = "http://schemas.microsoft.com/identity/claims/objectidentifier";
        /// <summary>
        /// Ends with a colon and a space so detail text can be appended directly, giving
        /// "Validation Failure: " followed by the detail.
        /// </summary>
        public static readonly string VALIDATION_FAILURE = "Validation Failure: ";

        /// <summary>
        /// The only operation key using the PATCH method.
        /// </summary>
        public static readonly string UPDATE_USER_PREFERENCE = "PATCH/users/me/preferences";
        public static readonly string UPDATE_USER_PREFERENCE_MESSAGE = "Update user preferences";
        public static readonly string USER_NOT_ASSIGNED_TO_TENANT = "User does not have access on tenant";

        /// <summary>
        /// The *_NULL_IN_HEADER pair covers a null value and the *_NF_CONTEXT pair a value not
        /// found in context. All four tell the caller to send it in headers or the token.
        /// </summary>
        public static readonly string USER_ID_NULL_IN_HEADER = "UserId is null. Pass UserId in Headers or in token.";
        public static readonly string USER_EMAIL_NULL_IN_HEADER = "UserEmail is null. Pass UserEmail in Headers or in token.";
        public static readonly string USER_ID_NF_CONTEXT = "UserId not found in context. Pass UserId in Headers or in token.";
        public static readonly string USER_EMAIL_NF_CONTEXT = "UserEmail not found in context. Pass UserEmail in Headers or in token.";
    }
}
