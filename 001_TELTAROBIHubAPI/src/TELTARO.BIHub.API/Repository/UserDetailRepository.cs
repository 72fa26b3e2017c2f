/*
 * Reads a user's tenant and group memberships and a JSON preference blob through stored
 * procedures. GetUser receives one row per user, tenant and group combination and folds them into
 * a single view. It holds one entry per distinct TenantId, each listing its distinct groups, which
 * it finds by filtering the same DataTable again. Preference reads and updates both return the
 * stored preference parsed from JSON, or null when no row or an empty value comes back.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Data;

namespace TELTARO.BIHub.API.Repository
{
    public class UserDetailRepository : IUserDetailRepository
    {
        private IExecuteProcedure _executeProcedure;
        public UserDetailRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }
        /// <summary>
        /// Returns null when the procedure yields no rows at all. Otherwise the user id in the
        /// result equals the id passed in.
        /// </summary>
        public async Task<UserDetailView> GetUser(Guid usersId)
        {
            var userparameters = new Dictionary<string, object>
            {
                { SQLConstants.USER_ID, Convert.ToString(usersId) }
            };
            DataTable usersProcData = await _executeProcedure.ExecuteReadProcedure(userparameters, SQLConstants.USER_DETAILS_SP);
            var userId = Guid.Parse(Convert.ToString(usersId).ToLower());
            if (usersProcData.Rows.Count > 0)
            {
                var processedTenants = new HashSet<Guid?>();
                var tenants = new List<UserTenantView>();
                foreach (DataRow usersRow in usersProcData.Rows)
                {
                    // An empty TenantId becomes null. Null is itself a valid HashSet key, so every
                    // row without a tenant collapses into a single tenant entry.
                    var tenantId = !Convert.ToString(usersRow["TenantId"]).IsNullOrEmpty()
                            ? (Guid?)Guid.Parse(Convert.ToString(usersRow["TenantId"]))
                            : null;

                    var defaultThemeId = !Convert.ToString(usersRow["DefaultThemeId"]).IsNullOrEmpty()
                        ? (Guid?)Guid.Parse(Convert.ToString(usersRow["DefaultThemeId"]))
                        : null;

                    var tenantName = Convert.ToString(usersRow["TenantName"]);

                    // Owner is true only when the role column is non-empty and equals the Owner
                    // enum name ignoring case, since both sides are lowercased before comparing.
                    var isOwner = (Convert.ToString(usersRow[SQLConstants.TENANT_LEVEL_ROLE]).IsNullOrEmpty()
                        || !Convert.ToString(usersRow[SQLConstants.TENANT_LEVEL_ROLE]).ToLower()
                        .Equals(Convert.ToString(TenantRole.Owner).ToLower())) ? false : true;

                    // Only the first row seen for a tenant supplies its name, default theme and
                    // owner flag. Later rows for that tenant are skipped here, since their groups
                    // were already gathered.
                    if (!processedTenants.Contains(tenantId))
                    {
                        // Selects rows from the whole table, not just the ones after the current
                        // row, so every group of the tenant is found at once. For example, rows
                        // (T1,G1), (T2,G1), (T1,G2) and (T1,G1) give T1 with G1 and G2, and T2
                        // with G1.
                        var groupRows = usersProcData.Select($"TenantId = '{tenantId}'");
                        var processedGroups = new HashSet<Guid?>();
                        var groups = new List<UserGroupDetails>();
                        foreach (var groupRow in groupRows)
                        {
                            var groupId = Convert.ToString(groupRow["GroupId"]);
                            // Rows with no group are skipped, so a tenant whose rows carry no
                            // group gets an empty Groups list.
                            if (!groupId.IsNullOrEmpty())
                            {
                                var group = new UserGroupDetails
                                {
                                    GroupId = Guid.Parse(groupId),
                                    DisplayName = Convert.ToString(groupRow["DisplayName"]),
                                    Description = Convert.ToString(groupRow["Description"]),
                                };

                                // Duplicate rows for the same group keep the display name and
                                // description from the first occurrence.
                                if (!processedGroups.Contains(group.GroupId))
                                {
                                    processedGroups.Add(group.GroupId);
                                    groups.Add(group);
                                }
                            }
                        }

                        var tenant = new UserTenantView
                        {
                            TenantId = tenantId,
                            TenantName = tenantName,
                            DefaultThemeId= defaultThemeId,
                            IsOwner = isOwner,
                            Groups = groups
                        };

                        processedTenants.Add(tenantId);
                        tenants.Add(tenant);
                    }
                }
                var users = new UserDetailView
                {
                    UserId = userId,
                    Tenants = tenants
                };
                return users;
            }
            return null;
        }
        /// <summary>
        /// Reads the preference JSON from the first row only. It returns null both when no row
        /// exists and when the stored value is empty.
        /// </summary>
        public async Task<UserPreference> GetUserPreferences(Guid userId)
        {
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.USER_ID, Convert.ToString(userId) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT}
            };

            var usersPreferenceProcData = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.USER_PREFERENCES);
            if (usersPreferenceProcData.Rows.Count > 0)
            {
                var preference = !Convert.ToString(usersPreferenceProcData.Rows[0]["UserPreference"]).IsNullOrEmpty()
                                ? JsonConvert.DeserializeObject<UserPreference>(Convert.ToString(usersPreferenceProcData.Rows[0]["UserPreference"]))
                                : null;
                return preference;
            }

            return null;
        }

        /// <summary>
        /// Serializes the whole preference object, so properties left null are stored as JSON nulls
        /// rather than skipped. It runs through the read path so the procedure's result set can be
        /// returned. The value handed back is what that result's first row holds, parsed from JSON,
        /// not the object passed in. It is null when no row comes back.
        /// </summary>
        public async Task<UserPreference> UpdateUserPreference(Guid userId, UserPreference userPreference)
        {
            string user_preference = JsonConvert.SerializeObject(userPreference);
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.USER_ID, Convert.ToString(userId)},
                { SQLConstants.USER_PREFERENCE, user_preference},
                { SQLConstants.STATEMENT_TYPE, SQLConstants.UPDATE }
            };
            var usersPreferenceProcData = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.USER_PREFERENCES);
            if (usersPreferenceProcData.Rows.Count>0)
            {
                var preference = !Convert.ToString(usersPreferenceProcData.Rows[0]["UserPreference"]).IsNullOrEmpty()
                        ? JsonConvert.DeserializeObject<UserPreference>(Convert.ToString(usersPreferenceProcData.Rows[0]["UserPreference"]))
                        : null;
                return preference;
            }
            return null;
        }
    }

}
