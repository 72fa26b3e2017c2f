/*
 * Holds the fixed strings the admin API draws on: outcome and error texts, route identifiers
 * written as an HTTP verb joined to a path template, short operation descriptions, identity
 * claim-type keys and the role and scope values beside them, accepted image formats, and the
 * controller and endpoint lists tied to the tenant-admin role. Everything is a static readonly
 * field of one static class, so the values are set once when the type is first used and every
 * caller reads the same instance. There is no logic here. Each field's meaning comes from how
 * other code compares, formats or returns it, so changing a value changes what that code sees.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELTARO.BIHub.API.Admin.Common
{
    /// <summary>
    /// Static, so it cannot be instantiated or subclassed. Members are static readonly fields
    /// rather than const, so they are not compile-time constants: they cannot be used as attribute
    /// arguments, as switch case labels or as optional parameter defaults, and other assemblies
    /// read them at run time instead of copying them in at build time.
    /// </summary>
    public static class MessageConstants
    {
        #region SuccessMessages

        /// <summary>
        /// Complete sentences that report a finished operation. Each is self-contained, so it can
        /// be returned as is without prepending a count or a name.
        /// </summary>
        public static readonly string USER_CREATION_SUCCESS = "New user successfully created.";
        public static readonly string ROLE_CREATION_SUCCESS = "New role successfully created.";
        public static readonly string ROLE_UPDATION_SUCCESS = "Role successfully updated.";
        public static readonly string ROLE_DELETION_SUCCESS = "Role successfully deleted.";
        public static readonly string ASSETS_ASSIGN_SUCCESS = "Assets successfully assigned.";
        public static readonly string ROLE_ASSIGN_SUCCESS = "Role successfully assigned.";
        public static readonly string DYNAMIC_DATASETID_UPDATE_SUCCESS = "Dynamic dataset id successfully updated.";
        public static readonly string ROLE_REVOKE_SUCCESS = "Role successfully revoked.";
        public static readonly string DATASET_BIND_SUCCESS = "Successfully binded dataset to the report.";
        public static readonly string DELETE_TENANT_ADMIN_SUCCESS = "Successfully deleted tenant owner.";
        #endregion

        #region Denial messages

        /// <summary>
        /// This region is not limited to refusals. It also holds success texts such as the trace,
        /// branding, asset refresh, capacity, group and deletion messages, so search the whole
        /// class before adding a duplicate.
        /// </summary>
        public static readonly string TENANT_NAME_NOT_FOUND = "Tenant name not found";
        public static readonly string TENANT_ID_NOT_FOUND = "Tenant Id not found";
        public static readonly string BINDED_DATASET_NOT_FOUND = "Binded Dataset for the report does not exist";
        public static readonly string NO_ASSETS_EXISTS = "No assets exists for this Tenant, if assets actually exist, try refreshing.";
        public static readonly string TENANT_NAME_EXIST = "Tenant name already Exist, Please provide other tenant Name.";
        public static readonly string TENANT_ID_EXIST = "Tenant Id already Exist, Please provide a different Id.";
        public static readonly string DELETE_INVALID_TENANT = "TenantId invalid, Not able to delete tenant. Please provide a valid Name.";
        public static readonly string TENANT_DELETION_ERROR = "Tenant deletion failed due to some error.";
        public static readonly string TRACE_LOGGED = "Trace successfully logged.";
        public static readonly string BRANDING_DETAIL_ADD_SUCCESS = "Branding details successfully added.";
        public static readonly string BRANDING_DETAIL_UPDATE_SUCCESS = "Branding details successfully updated.";
        public static readonly string BRANDING_DETAIL_DELETE_SUCCESS = "Branding details successfully deleted, changes might be reflected a few minutes later.";
        /// <summary>
        /// Two separate authorization texts: this full sentence and the single word on the next
        /// line. Code comparing a response message against one of them will not match the other.
        /// </summary>
        public static readonly string UNAUTHORIZED_ACCESS = "User does not have proper authorization";
        public static readonly string UNAUTHORIZED = "Unauthorized";
        public static readonly string ASSET_REFRESH_SUCCESS = "Asset table is successfully refreshed.";
        public static readonly string CAPACITY_REFRESH_SUCCESS = "Capacities is successfully refreshed.";
        public static readonly string THEME_DELETION_SUCCESS = "Theme successfully deleted.";
        public static readonly string CLEAN_UP_SUCCESS = "Clean up process successful.";
        public static readonly string GROUP_DELETION_SUCCESS = "Requested group successfully deleted.";
        public static readonly string GROUP_USER_ADD_SUCCESS = "Users successfully added to the groups.";
        public static readonly string BULK_GROUP_USER_REMOVE_SUCCESS = "Users successfully removed from the groups.";
        public static readonly string BULK_GROUP_ASSET_REMOVE_SUCCESS = "Assets access successfully revoked from the groups.";
        public static readonly string UPDATE_GROUP_ASSET_ACCESS_SUCCESS = "Assets access successfully updated.";
        /// <summary>
        /// The assignment and un-assignment failure texts are worded differently. The revoke text
        /// asks for an immediate capacity refresh, and the assign text only asks for a retry.
        /// </summary>
        public static readonly string CAPACITY_ASSIGN_ERROR = "Capacity assignment failed, please try again!";
        public static readonly string CAPACITY_REVOKE_ERROR = "Capacity un-assignment failed, please refresh capacity details immediately!";
        public static readonly string REMOVED_CAPACITY = "Successfully removed capacity.";
        public static readonly string ASSIGNED_CAPACITY = "Successfully assigned capacity.";
        public static readonly string STARTED_CAPACITY = "Successfully started capacity.";
        public static readonly string PAUSED_CAPACITY = "Successfully paused capacity.";
        public static readonly string DELETED_SERVICE_PRINCIPLE_PROFILE = "Successfully deleted service principal profile Id.";
        public static readonly string DELETED_TENANT = "Tenant deletion successfull.";
        public static readonly string UPDATED_USER = "User updation successfull.";
        public static readonly string DELETED_USER_SUCCESS = "User deletion successfull";
        /// <summary>
        /// NO_USER_EXIST describes an empty collection, while USER_NOT_FOUND describes a single
        /// lookup that missed, so pick the one that matches the query shape.
        /// </summary>
        public static readonly string NO_USER_EXIST = "No users exist.";
        public static readonly string USER_NOT_FOUND = "User not found.";
        public static readonly string CAPACITY_NOT_FOUND = "Capacity not found.";
        public static readonly string USER_ALREADY_EXIST = "User already exists, cannot be created again.";
        public static readonly string USER_ROLE_TENANT_ALREADY_EXIST = "User already has this roles/assets/tenant, cannot assign it again.";
        /// <summary>
        /// Starts with a space and has no subject, so it reads correctly only after something is
        /// put in front of it. For example, the count 2 concatenated with this value gives "2
        /// assets doesn't belong to this tenant. ". The trailing space is part of the value too.
        /// </summary>
        public static readonly string ONE_OR_MORE_ASSET_TENANT_NOT_FOUND = " assets doesn't belong to this tenant. ";
        public static readonly string USER_ROLE_ASSET_TENANT_NOT_EXIST = "User doesn't have this role/asset/tenant, cannot revoke non existing role.";
        public static readonly string USER_ROLE_NOT_EXIST = "User doesn't have any roles.";
        public static readonly string NO_ROLE_EXIST = "No roles exist.";
        /// <summary>
        /// This text and TENANT_ID_REQUIRED below share the same sentence pattern, naming the field
        /// followed by "is a required field, it must be specified".
        /// </summary>
        public static readonly string ROLE_ID_REQUIRED = "RoleId is a required field, it must be specified.";
        public static readonly string ROLE_NOT_FOUND = "Role doesn't exist.";
        public static readonly string ROLE_NAME_ALREADY_EXIST = "Role with the same name already exist, Please provide a different name.";
        public static readonly string TENANT_ID_REQUIRED = "TenantId is a required field, it must be specified.";
        public static readonly string AT_LEAST_ONE_ASSET_ID_REQUIRED = "User should have at least one asset assigned for them to be part of this tenant.";
        /// <summary>
        /// Concerns an owner acting on a tenant other than their own. It is worded differently from
        /// UNAUTHORIZED_ACCESS and INSUFFICIENT_ACCESS, and code matching on text must use this
        /// exact value.
        /// </summary>
        public static readonly string ADMIN_TENANT_ID_INVALID = "Owner cannot perform operation on different tenant!";
        public static readonly string TENANT_NOT_FOUND = "Tenant doesn't exist.";
        public static readonly string ASSET_TENANT_NOT_FOUND = "Asset doesn't belong to this tenant.";
        /// <summary>
        /// Like the other texts in this run, this one begins with a space and needs a count or list
        /// in front of it. With 1 in front, it reads "1 assets doesn't belong to this tenant, rest
        /// are successfully assigned to the user". The wording itself says the remaining assets
        /// went through.
        /// </summary>
        public static readonly string ONE_ASSET_TENANT_NOT_FOUND_ASSIGN = " assets doesn't belong to this tenant, rest are successfully assigned to the user";
        public static readonly string ONE_ASSET_ROLE_NOT_FOUND_ASSIGN = " assets are allotted invalid roleIds, rest are successfully assigned to the user";
        /// <summary>
        /// The _1 and _2 forms have the same opening clause. _1 adds that the remaining assets were
        /// assigned, while _2 stops after the failure, so _2 fits the case where nothing else was
        /// assigned. Both need a prefix, because each begins with a space.
        /// </summary>
        public static readonly string ONE_ASSET_ROLE_TENANT_NOT_FOUND_ASSIGN_1 = " assets doesn't belong to this tenant or are given invalid roles, rest are successfully assigned to the user";
        public static readonly string ONE_ASSET_ROLE_TENANT_NOT_FOUND_ASSIGN_2 = " assets doesn't belong to this tenant or are given invalid roles.";
        /// <summary>
        /// Revoke counterparts of the _1/_2 pair above, with the same leading space. For example,
        /// "3" followed by _2 gives "3 assets have invalid roles/tenants or are not assigned to the
        /// user."
        /// </summary>
        public static readonly string ONE_ASSET_TENANT_NOT_FOUND_REVOKE_1 = " assets have invalid roles/tenants or are not assigned to the user, rest are successfully revoke from the user.";
        public static readonly string ONE_ASSET_TENANT_NOT_FOUND_REVOKE_2 = " assets have invalid roles/tenants or are not assigned to the user.";
        public static readonly string SINGLE_USER_TENANT = "User can only be a part of only one tenant.";
        public static readonly string ASSET_ID_REQUIRED = "Asset and role details are a required field, it must be specified.";
        public static readonly string ASSETS_ALREADY_ASSIGNED = "User already has these assets assigned.";
        public static readonly string DATASET_BIND_UNSUCCESSFUL = "Dataset bind to report failed.";
        /// <summary>
        /// Begins with a space and the verb, so the failed asset names or count must come first.
        /// For instance, "Sales, Finance" followed by this value names the assets that were not
        /// added.
        /// </summary>
        public static readonly string ASSET_INSERTION_ERROR = " are failed to get added to the Asset table please refresh again!";
        /// <summary>
        /// The insertion, deletion and update texts differ only in the operation word and share the
        /// same "Internal SQL Server error!" ending.
        /// </summary>
        public static readonly string INSERTION_SQL_ROLLBACK_ERROR = "Unable to perform insertion operation, Internal SQL Server error!";
        public static readonly string DELETION_SQL_ROLLBACK_ERROR = "Unable to perform deletion operation, Internal SQL Server error!";
        public static readonly string UPDATION_SQL_ROLLBACK_ERROR = "Unable to perform update operation, Internal SQL Server error!";
        public static readonly string INTERNAL_SERVER_ERROR = "Internal Server error!";
        /// <summary>
        /// The next three texts are about which Power BI workspaces can be reached: a missing
        /// initial catalog for Pro workspaces, and workspaces without premium or enabled capacity.
        /// </summary>
        public static readonly string CATALOG_ERROR = "Initial catalog property is required in order to connect to Power BI Pro workspaces.";
        public static readonly string PREMIUM_CAPACITY_ERROR = "Only workspaces hosted with premium capacity are supported.";
        public static readonly string NO_CAPACITY_ENABLED = "Capacity is not enabled for your application, cannot fetch non-capacity enabled workspace.";
        /// <summary>
        /// A regular expression, not a message. It is anchored by ^ to the start of a data-URI
        /// prefix and requires one of five image subtypes, then ";base64,".
        /// "data:image/jpeg;base64,/9j..." matches. "data:image/svg+xml;base64,..." does not,
        /// because svg+xml is not in the alternation. Without RegexOptions.IgnoreCase,
        /// "data:image/PNG;base64," also fails. Nothing after the comma is checked, because there
        /// is no end anchor.
        /// </summary>
        public static readonly string IMAGE_FORMATS = "^data:image/(png|jpg|jpeg|bmp|gif);base64,";
        /// <summary>
        /// Holds the same five extensions as the pattern above, in lower case. If a format is added
        /// to one and not the other, the two will disagree. readonly only stops the field from
        /// being reassigned. Entries can still be added or removed through the shared list, and
        /// every reader sees that change. List.Contains compares strings ordinally, so "PNG" is not
        /// found.
        /// </summary>
        public static readonly List<string> IMAGE_FORMATS_LIST = new List<string>() { "png", "jpg", "jpeg", "bmp", "gif" };
        public static readonly string IMAGE_ALREADY_EXISTS = "Branding detail already contain some details, please try updating.";
        public static readonly string IMAGE_DOESNT_EXISTS = "Branding detail doesn't contain any details.";
        public static readonly string IMAGE_DOESNT_EXISTS_ON_BLOB = "Branding detail doesn't contain any details, It doesn't exist.";
        /// <summary>
        /// Paired with IMAGE_FORMATS_LIST and the pattern above: this is the text for an extension
        /// outside those five.
        /// </summary>
        public static readonly string INVALID_IMAGE_EXTENTION = "Invalid image extention provided!";
        public static readonly string DATABASE_SERVICE_FAILED = "Tenant creation failed, Server error!";
        /// <summary>
        /// Differs from TENANT_NAME_EXIST: this one is phrased as an availability answer and
        /// matches the name-availability routes further down.
        /// </summary>
        public static readonly string TENANT_NAME_UNAVAILABLE = "Name already taken, Choose a different tenant name.";
        public static readonly string GROUP_NOT_FOUND = "Group with the given Id does not exist!";

        #endregion

        #region Endpoint Names

        /// <summary>
        /// Route identifiers take the form verb, slash, path template, with no space, such as
        /// "GET/users/{userId}". The brace segments are literal text. Nothing in this class
        /// replaces them, so these strings equal route templates, not concrete request paths like
        /// "/users/42".
        /// </summary>
        public static readonly string GET_USERS = "GET/users";
        public static readonly string GET_USER = "GET/users/{userId}";
        public static readonly string POST_USER = "POST/users";
        public static readonly string ASSIGN_USER = "POST/users/{userId}/roles/assign";
        public static readonly string PUT_DYNAMIC_DATASET_ID = "PUT/assets/{assetId}/users/{userId}";
        public static readonly string DELETE_DYNAMIC_DATASET_ID = "Delete/assets/{assetId}/dynamicDatasetId";
        public static readonly string REVOKE_USER = "POST/users/{userId}/roles/revoke";
        public static readonly string DELETE_USER = "DELETE/users/{userId}";
        /// <summary>
        /// The same route with and without a {tenantId} segment. The two values differ only in that
        /// trailing segment.
        /// </summary>
        public static readonly string REFRESH_ASSETS = "GET/users/refreshAssets";
        public static readonly string REFRESH_ASSET = "GET/users/refreshAssets/{tenantId}";
        public static readonly string GET_ASSETS = "GET/users/assets";
        public static readonly string GET_ASSETS_OF_TENANT = "GET/users/assets/{tenantId}";
        public static readonly string TRACE = "POST/trace";
        public static readonly string CLEAN_UP = "POST/cleanUp";
        public static readonly string GET_BRANDING = "GET/branding";
        public static readonly string POST_BRANDING = "POST/branding";
        public static readonly string PUT_BRANDING = "PUT/branding";
        public static readonly string DELETE_BRANDING = "DELETE/branding";
        public static readonly string GET_CAPACITIES = "GET/capacities";
        /// <summary>
        /// Capacity routes use the singular "tenant" segment, unlike the "tenants" routes that
        /// follow, so text matching must use each value as written.
        /// </summary>
        public static readonly string POST_CAPACITY = "POST/tenant/{tenantId}/assign/{capacityId}";
        public static readonly string DELETE_CAPACITY = "DELETE/tenant/{tenantId}/unassign";
        public static readonly string GET_ROLES = "GET/roles";
        public static readonly string POST_ROLE = "POST/roles";
        public static readonly string PUT_ROLE = "PUT/roles";
        public static readonly string DELETE_ROLE = "DELETE/roles";
        /// <summary>
        /// Asset refresh is per tenant. Capacity refresh exists both for all tenants and for a
        /// single tenant, with the plural and singular names telling them apart.
        /// </summary>
        public static readonly string POST_REFRESH_ASSETS = "POST/tenants/{tenantId}/refreshAssets";
        public static readonly string POST_REFRESH_CAPACITIES = "POST/tenants/refreshCapacities";
        public static readonly string POST_REFRESH_CAPACITY = "POST/tenants/{tenantId}/refreshCapacity";
        public static readonly string GET_TENANT_ASSETS = "GET/tenants/{tenantId}/assets";
        public static readonly string GET_TENANTS = "GET/tenants";
        public static readonly string GET_TENANT = "GET/tenants/{tenantId}";
        public static readonly string GET_TENANT_USERS = "GET/tenants/{tenantId}/users";
        /// <summary>
        /// The template starts directly with {tenantId} and has no "tenants" segment in front of
        /// it.
        /// </summary>
        public static readonly string POST_USERS_OF_TENANT = "POST/{tenantId}/users/onboard";
        public static readonly string GET_TENANTS_TO_ONBOARD = "GET/tenants/onboard/available";
        /// <summary>
        /// The onboarding and update availability checks have the same template shape except for
        /// one word after {tenantId}. Code that rebuilds either path must copy that word exactly as
        /// it is stored here.
        /// </summary>
        public static readonly string GET_TENANTS_ONBOARD_AVAILABLE = "GET/tenants/{tenantId}/onboard/name/{tenantName}/available";
        public static readonly string GET_TENANTS_UPDATE_NAME_AVAILABLE = "GET/tenants/{tenantId}/udpate/name/{tenantName}/available";
        public static readonly string POST_TENANT = "POST/tenants";
        public static readonly string DELETE_TENANT = "DELETE/tenants";
        public static readonly string POST_BIND_DATASET = "POST/tenants/{tenantId}/bind";
        public static readonly string GET_BIND_DATASETS = "GET/tenants/{tenantId}/bind";
        public static readonly string GET_BIND_DATASET = "GET/tenants/{tenantId}/reports/{reportId}";
        public static readonly string GET_THEMES = "GET/themes";
        public static readonly string GET_THEME = "GET/themes/{themeId}";
        public static readonly string POST_THEME = "POST/themes";
        public static readonly string PUT_THEME = "PUT/themes/{themeId}";
        public static readonly string DELETE_THEME = "DELETE/themes/{themeId}";
        public static readonly string ASSIGN_THEME = "POST/tenant/{tenantId}/themes/assign";
        public static readonly string UNASSIGN_THEME = "POST/tenant/{tenantId}/themes/unassign";
        public static readonly string DUPLICATE_THEME = "POST/themes/{themeId}/duplicate";
        public static readonly string GET_WORKSPACE_USERS = "GET/tenants/{tenantId}/pbiUsers";
        public static readonly string POST_WORKSPACE_USER = "POST/tenants/{tenantId}/pbiUsers";
        public static readonly string DELETE_WORKSPACE_USER = "DELETE/tenants/{tenantId}/pbiUsers/{userIdentifier}";
        public static readonly string PUT_WORKSPACE_USER = "PUT/tenants/{tenantId}/pbiUsers";
        public static readonly string GET_GROUPS = "GET/tenants/{tenantId}/groups";
        public static readonly string GET_GROUP = "GET/tenants/{tenantId}/groups/{groupId}";
        public static readonly string PUT_GROUP = "PUT/tenants/{tenantId}/groups/{groupId}";
        public static readonly string POST_GROUP = "POST/tenants/{tenantId}/groups";
        public static readonly string DELETE_GROUP = "DELETE/groups/{groupId}";
        public static readonly string GET_GROUP_USERS = "GET/groups/{groupId}/users";
        public static readonly string POST_GROUP_USERS = "POST/tenants/{tenantId}/groups/{groupId}/users";
        public static readonly string GET_GROUP_ASSETS = "GET/groups/{groupId}/assets";
        public static readonly string DELETE_GROUP_USERS = "DELETE/groups/{groupId}/users";
        public static readonly string POST_GROUP_ASSETS = "POST/tenants/{tenantId}/groups/{groupId}/assets";
        public static readonly string DELETE_GROUP_ASSETS = "DELETE/groups/{groupId}/assets";
        public static readonly string UPDATE_GROUP_ASSETS = "PATCH/groups/{groupId}/assets/{assetId}";
        #endregion

        #region Swagger Message

        /// <summary>
        /// Short descriptions of operations. Many share their stem with a route name above plus
        /// _MESSAGE, such as GET_USERS and GET_USERS_MESSAGE, but the pairing is by name only and
        /// nothing links them.
        /// </summary>
        public static readonly string GET_USERS_MESSAGE = "Fetch users";
        public static readonly string GET_USER_MESSAGE = "Fetch user";
        public static readonly string POST_USER_MESSAGE = "User creation";
        public static readonly string DELETE_USER_MESSAGE = "User deletion";
        public static readonly string ASSIGN_USER_MESSAGE = "Roles Assignment";
        public static readonly string UPDATE_ASSET_MESSAGE = "Dynamic datasetId update";
        public static readonly string DELETE_DYNAMIC_DATASET_ID_MESSAGE = "Dynamic datasetId delete";
        /// <summary>
        /// A completion text placed among the descriptions. It reports a finished delete rather
        /// than naming an operation, and THEME_UPDATE_SUCCESSFULL and THEME_INSERT_SUCCESSFULL
        /// below work the same way.
        /// </summary>
        public static readonly string DYNAMIC_DATASETID_DELETE_SUCCESS = "Dynamic datasetId deleted successfully";
        public static readonly string REVOKE_USER_MESSAGE = "Roles Un-Assignment";
        public static readonly string TRACE_MESSAGE = "Custom trace logging";
        public static readonly string CLEAN_UP_MESSAGE = "Clean up database";
        public static readonly string GET_BRANDING_MESSAGE = "Fetch branding details";
        public static readonly string POST_BRANDING_MESSAGE = "Create branding details";
        public static readonly string PUT_BRANDING_MESSAGE = "Update branding details";
        public static readonly string DELETE_BRANDING_MESSAGE = "Delete branding details";
        public static readonly string GET_CAPACITIES_MESSAGE = "Fetch capacities";
        public static readonly string POST_CAPACITY_MESSAGE = "Assign capacity";
        public static readonly string DELETE_CAPACITY_MESSAGE = "Unassign capacity";
        public static readonly string GET_ROLES_MESSAGE = "Fetch roles";
        public static readonly string POST_ROLE_MESSAGE = "Role creation";
        public static readonly string PUT_ROLE_MESSAGE = "Role updation";
        public static readonly string DELETE_ROLE_MESSAGE = "Role deletion";
        public static readonly string POST_REFRESH_ASSETS_MESSAGE = "Refresh assets of tenant";
        public static readonly string POST_REFRESH_CAPACITIES_MESSAGE = "Refresh capacity details of all tenants";
        public static readonly string POST_REFRESH_CAPACITY_MESSAGE = "Refresh capacity details of a tenant";
        public static readonly string GET_TENANT_ASSETS_MESSAGE = "Fetch assets of tenant";
        public static readonly string GET_TENANTS_MESSAGE = "Fetch tenants";
        public static readonly string GET_TENANT_MESSAGE = "Fetch tenant";
        public static readonly string GET_TENANT_USERS_MESSAGE = "Fetch users of tenant";
        public static readonly string POST_USERS_OF_TENANT_MESSAGE = "Onboarding users of a tenant";
        public static readonly string GET_TENANTS_TO_ONBOARD_MESSAGE = "Fetch tenants available for onboarding";
        public static readonly string GET_TENANTS_ONBOARD_AVAILABLE_MESSAGE = "Fetch tenant name availability for onboarding";
        public static readonly string GET_TENANTS_UPDATE_NAME_AVAILABLE_MESSAGE = "Fetch tenant name availability for updating tenant name";
        public static readonly string POST_TENANT_MESSAGE = "Tenant creation";
        public static readonly string DELETE_TENANT_MESSAGE = "Tenant deletion";
        public static readonly string POST_BIND_DATASET_MESSAGE = "Bind dataset to a report";
        public static readonly string GET_BIND_DATASET_MESSAGE = "Get Binded dataset of a report";
        public static readonly string GET_THEMES_MESSAGE = "Fetch themes";
        public static readonly string GET_THEME_MESSAGE = "Fetch theme";
        public static readonly string POST_THEME_MESSAGE = "Theme creation";
        public static readonly string PUT_THEME_MESSAGE = "Theme updation";
        public static readonly string DELETE_THEME_MESSAGE = "Theme deletion";
        public static readonly string ASSIGN_THEME_MESSAGE = "Theme assignment";
        public static readonly string UNASSIGN_THEME_MESSAGE = "Theme unassignment";
        public static readonly string DUPLICATE_THEME_MESSAGE = "Duplicate theme";
        public static readonly string GET_WORKSPACE_USERS_MESSAGE = "Fetch users of workspace";
        public static readonly string POST_WORKSPACE_USER_MESSAGE = "Assign user to workspace";
        public static readonly string DELETE_WORKSPACE_USER_MESSAGE = "Unassign user from workspace";
        public static readonly string PUT_WORKSPACE_USER_MESSAGE = "Update user in workspace";
        public static readonly string THEME_UPDATE_SUCCESSFULL = "Theme updated successfully";
        public static readonly string THEME_INSERT_SUCCESSFULL = "Theme created successfully";
        /// <summary>
        /// The group descriptions are in the past or present participle, such as "Fetched..." or
        /// "Adding...", unlike the noun phrases used by the earlier entries.
        /// </summary>
        public static readonly string GET_GROUPS_MESSAGE = "Fetched list of group of the given tenant";
        public static readonly string GET_GROUP_MESSAGE = "Fetched group of the given tenant";
        public static readonly string POST_GROUP_MESSAGE = "Created group under the provided tenant";
        public static readonly string PUT_GROUP_MESSAGE = "Updated existing group under the provided tenant";
        public static readonly string DELETE_GROUP_MESSAGE = "Deleted group for the given tenant";
        public static readonly string GET_GROUP_USERS_MESSAGE = "Fetched users of the given group";
        public static readonly string GET_GROUP_ASSETS_MESSAGE = "Fetched assets of the given group";
        public static readonly string POST_GROUP_USERS_MESSAGE = "Adding users to a given group";
        public static readonly string DELETE_GROUP_USERS_MESSAGE = "Removing users from a given group";
        public static readonly string POST_GROUP_ASSETS_MESSAGE = "Assigning assets access to a given group";
        public static readonly string DELETE_GROUP_ASSETS_MESSAGE = "Revoking assets access from a given group";
        public static readonly string UPDATE_GROUP_ASSETS_MESSAGE = "Updating asset access of a given group";



        #endregion
        #region Access Keys
        /// <summary>
        /// The claim-type URI under which the Microsoft identity platform's object identifier claim
        /// appears once a token is mapped to .NET claims. Lookups by claim type compare the whole
        /// URI, so any change to the value means that claim is no longer found.
        /// </summary>
        public static readonly string OBJECT_ID_TOKEN_KEY = "http://schemas.microsoft.com/identity/claims/objectidentifier";

        #endregion

        #region New Features 1.1

        /// <summary>
        /// Unlike the earlier route names, these put a space between the verb and the path, as in
        /// "GET /tenant/{tenantId}/admin". Textual comparison therefore treats the two styles as
        /// different strings.
        /// </summary>
        public static readonly string GET_TENANT_OWNER = "GET /tenant/{tenantId}/admin";
        public static readonly string GET_TENANT_OWNER_MESSAGE = "Get tenant owner";
        public static readonly string POST_TENANT_OWNER = "POST /tenant/{tenantId}/admin";
        public static readonly string POST_TENANT_OWNER_MESSAGE = "Create tenant owner";
        public static readonly string PUT_TENANT_OWNER = "PUT /tenant/{tenantId}/admin";
        public static readonly string PUT_TENANT_OWNER_MESSAGE = "Update tenant owner";
        public static readonly string DELETE_TENANT_OWNER = "DELETE /tenant/{tenantId}/admin";
        /// <summary>
        /// Same spaced verb-and-path form and singular "tenant" segment as the owner routes above.
        /// </summary>
        public static readonly string ONBOARD_USER_DETAILS = "GET /tenant/{tenantId}/onboard/users/details";
        /// <summary>
        /// Refers specifically to the owner role id, not to role ids in general, and is separate
        /// from ROLE_NOT_FOUND.
        /// </summary>
        public static readonly string INVALID_ROLE_ID = "Invalid owner role id provided";
        public static readonly string DELETE_TENANT_OWNER_MESSAGE = "Delete tenant owner";
        public static readonly string ONBOARD_USER_DETAILS_MESSAGE = "Fetch details of user available for onboarding";
        /// <summary>
        /// Claim-type URI for the scope claim. BI_HUB_SCOPE below is a scope value kept beside it.
        /// </summary>
        public static readonly string OBJECT_ID_SCOPE_KEY = "http://schemas.microsoft.com/identity/claims/scope";
        /// <summary>
        /// Equal to the URI that System.Security.Claims.ClaimTypes.Role holds. Role checks built on
        /// ClaimTypes.Role therefore read the same claims as lookups using this key.
        /// </summary>
        public static readonly string OBJECT_ID_ROLE_KEY = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
        /// <summary>
        /// Role value kept next to the role claim key above. Claim values compare as exact strings,
        /// so the case and the dot separator are part of the value.
        /// </summary>
        public static readonly string BI_HUB_ADMIN_ROLE = "BIHub.Admin";
        public static readonly string BI_HUB_SCOPE = "BIHub.Read";
        public static readonly string INSUFFICIENT_ACCESS = "User doesn't have enough privileges to perform this operation.";
        /// <summary>
        /// Four controller names, without any "Controller" suffix. It is a shared, mutable list, so
        /// the same note as for IMAGE_FORMATS_LIST applies, and Contains matches case-sensitively.
        /// </summary>
        public static readonly List<string> TENANT_ADMIN_CONTROLLERS = new List<string>() { "Tenant", "User", "Role", "Capacity" };
        /// <summary>
        /// Each entry pairs an upper-case HTTP verb with a path template that starts with a slash.
        /// It uses the "tenants" and "/users" forms and has no verb prefix in the path. As a List,
        /// entries can repeat and Contains scans them in order. Tuple equality compares both
        /// strings ordinally, so ("get", "/roles") or ("GET", "/tenants/7") will not match: a
        /// lookup has to pass the upper-case verb and the route template, not the concrete request
        /// path.
        /// </summary>
        public static readonly List<(string, string)> TENANT_ADMIN_ALLOWED_ENDPOINTS = new List<(string, string)>() { ("POST", "/tenants/{tenantId}/refreshAssets"), ("POST", "/tenants/{tenantId}/refreshCapacity"),
        ("GET", "/tenants/{tenantId}/assets"), ("GET", "/tenants/{tenantId}/admin"), ("GET", "/tenants/{tenantId}/bind"), ("POST", "/tenants/{tenantId}/bind"), ("GET", "/tenants/{tenantId}/reports/{reportId}/bind"),
        ("GET", "/tenants"), ("GET", "/tenants/{tenantId}") , ("GET", "/tenants/{tenantId}/users"), ("POST", "/tenants/{tenantId}/bind"), ("POST", "/tenants/{tenantId}/reports/{reportId}/bind") ,
        ("POST", "/users"), ("GET", "/users/{userId}"), ("DELETE", "/users/{userId}"), ("POST", "/users/{userId}/roles/assign"),
        ("DELETE", "/users/{userId}/roles/revoke"), ("GET", "/roles"), ("GET", "/capacities") };
        /// <summary>
        /// The tenant update routes below use the "tenants" segment and the spaced verb form of
        /// this region, with {defaultThemeId} as the second placeholder of the theme patch.
        /// </summary>
        public static readonly string PUT_TENANT_MESSAGE = "Update tenant name";
        public static readonly string PATCH_TENANT_THEME_MESSAGE = "Update default theme of a tenant";
        public static readonly string PUT_TENANT = "PUT /tenants/{tenantId}";
        public static readonly string PATCH_TENANT_THEME = "PATCH /tenants/{tenantId}/themes/{defaultThemeId}";
        /// <summary>
        /// The failure text for the tenant name and default-theme updates defined just above. It
        /// asks for a later retry and does not name a cause.
        /// </summary>
        public static readonly string TENANT_UPDATE_UNSUCCESSFUL = "Unable to update Tenant, please try again later.";

        // New Features 1.1.1 + 1.1.1.1
        public static readonly string TENANT_THEME_ASSIGNMENT_SUCCESSFUL = "Theme successfully assigned to tenant";
        /// <summary>
        /// Paired with the assignment text on the previous line. The two differ only in the verb
        /// and in "to" versus "from", and neither needs a prefix.
        /// </summary>
        public static readonly string TENANT_THEME_UNASSIGNMENT_SUCCESSFUL = "Theme successfully unassigned from tenant";

        #endregion
    }
}
