/*
 * Reads and writes user, tenant, role and asset mappings by calling stored procedures through the
 * injected IExecuteProcedure. Each method builds a dictionary that maps parameter names to values
 * and passes it, with a procedure name from SQLConstants, to ExecuteReadProcedure or
 * ExecuteWriteProcedure. The read procedures return flat tables that hold one row per user, tenant
 * and asset combination. GetUser and GetUsers fold those rows into nested user, tenant and asset
 * objects, use hash sets to drop repeats, and let IncludeProps decide how deep that nesting goes.
 * Several write methods share one procedure and pass a @StatementType value to mark insert,
 * delete, update or select.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Admin.Repository
{
    /// <summary>
    /// User Repository for CRUD operations for Users
    /// </summary>
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// The only state the repository holds; it is set once in the constructor and used by every
        /// method to run procedures.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure;
        /// <summary>
        /// Constructor for User Repository
        /// </summary>
        /// <param name="iexecuteProcedure"></param>
        public UserRepository(IExecuteProcedure iexecuteProcedure)
        {
            // Stores the executor as given; no method here replaces it afterwards.
            _executeProcedure = iexecuteProcedure;
        }

        #region Get
        /// <summary>
        /// Get a user
        /// retrieving the user details for the specified user.
        /// </summary>
        /// <param name="usersId"></param>
        /// <param name="tenantAdminId"></param>
        /// <param name="include"></param>
        /// <returns>UserDetails</returns>
        public async Task<object> GetUser(Guid usersId, string tenantAdminId, IncludeProps include)
        {
            // The user id goes out in Convert.ToString's default form, not lowercased as in the
            // write methods, and the tenant admin id is passed through unchanged.
            Dictionary<string, object> parameters = new()
            {
                { "@UserId", Convert.ToString(usersId) },
                { "@TenantAdminId", tenantAdminId }
            };
            // Uses the same asset details procedure as GetUsers, but with a user id and tenant
            // admin id instead of paging and filter parameters.
            DataTable users = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.ADMIN_USERS_ASSET_DETAILS_SP);
            // Guid.Parse accepts hex digits in either case, so userId holds the same value as
            // usersId; it is the id placed on whichever model is returned.
            Guid userId = Guid.Parse(Convert.ToString(usersId).ToLower());
            // An empty result ends in the final else branch and returns null. A non-empty result
            // always returns an object, even when include is none.
            if (users.Rows.Count > 0)
            {
                // Tracks tenant ids already turned into views, so a tenant that spans several
                // asset rows is built once. A nullable key means all rows with an empty TenantId
                // share one null entry.
                HashSet<Guid?> hashSetTenantId = new();
                List<UserTenantView> userTenants = new List<UserTenantView>();
                List<TenantView> userTenantsView = new List<TenantView>();
                foreach (DataRow row in users.Rows)
                {
                    // With include set to none no row is read, and only a bare UserModel carrying
                    // the id is returned below.
                    if (include != IncludeProps.none)
                    {
                        Guid? tenantId = !Convert.ToString(row["TenantId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(row["TenantId"])) : null;
                        // An empty or missing tenant level role becomes null rather than an empty
                        // string.
                        string? tenantLevelRole = !Convert.ToString(row[SQLConstants.TENANT_LEVEL_ROLE]).IsNullOrEmpty() ?
                            Convert.ToString(row[SQLConstants.TENANT_LEVEL_ROLE]) : null;
                        // The role text and the text of TenantRole.Owner are both lowercased
                        // before comparing, so "OWNER", "owner" and "Owner" all set isOwner to
                        // true. An empty role gives false.
                        bool isOwner = (!Convert.ToString(row[SQLConstants.TENANT_LEVEL_ROLE]).IsNullOrEmpty() &&
                            Convert.ToString(row[SQLConstants.TENANT_LEVEL_ROLE]).ToLower()
                           == Convert.ToString(TenantRole.Owner).ToLower());
                        // Only the first row seen for a tenant builds its view. Later rows for the
                        // same tenant are skipped here, because the roles branch already gathers
                        // all of that tenant's rows in one pass.
                        if (!hashSetTenantId.Contains(tenantId))
                        {
                            // An empty tenant name is stored as null, matching the other optional
                            // columns.
                            string? tenantName = !Convert.ToString(row["TenantName"]).IsNullOrEmpty() ? Convert.ToString(row["TenantName"]) : null;

                            if (include == IncludeProps.roles)
                            {
                                // Pulls every row of the whole result for this tenant, so all of
                                // its assets are gathered when the tenant is first met, whatever
                                // order the rows come in.
                                DataRow[] tenantRows = users.Select($"TenantId = '{tenantId}'");
                                // Scoped to one tenant, so the same asset under two different
                                // tenants appears in both. Within one tenant only the first row
                                // for an asset is kept, including its role.
                                HashSet<Guid?> hashSetAssetId = new();
                                List<AssetDetailView> assetsWithRoles = new List<AssetDetailView>();
                                foreach (DataRow tenantRow in tenantRows)
                                {
                                    Guid? roleId = !Convert.ToString(tenantRow["RoleId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(tenantRow["RoleId"])) : null;
                                    Guid? assetId = !Convert.ToString(tenantRow["AssetId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(tenantRow["AssetId"])) : null;

                                    // Rows with an empty AssetId add no asset entry, so a tenant
                                    // whose rows carry no asset ends up with an empty Assets list.
                                    if (assetId is not null && !hashSetAssetId.Contains(assetId))
                                    {
                                        // The RLS role column holds a comma-separated list. For
                                        // example, "Sales,Region" becomes ["Sales","Region"].
                                        // Split does not trim, so spaces around commas stay part
                                        // of the entries.
                                        string? RlsRole = Convert.ToString(tenantRow["RlsRole"]);
                                        AssetDetailView assetWithRole = new()
                                        {
                                            AssetId = assetId,
                                            AssetName = Convert.ToString(tenantRow["AssetName"]),
                                            AssetType = Convert.ToString(tenantRow["AssetType"]),
                                            RlsRole = !RlsRole.IsNullOrEmpty() ? RlsRole.Split(",").ToList() : null,
                                            RoleId = roleId,
                                            RoleName = Convert.ToString(tenantRow["RoleName"]),
                                            CanCreate = Convert.ToBoolean(tenantRow["CanCreate"]),
                                            CanEdit = Convert.ToBoolean(tenantRow["CanEdit"]),
                                            CanView = Convert.ToBoolean(tenantRow["CanView"]),
                                            CanExport = Convert.ToBoolean(tenantRow["CanExport"])
                                        };
                                        hashSetAssetId.Add(assetId);
                                        assetsWithRoles.Add(assetWithRole);
                                    }
                                }
                                // Adding the tenant id here is what makes the check at the top of
                                // the loop skip this tenant's remaining rows.
                                if (!hashSetTenantId.Contains(tenantId))
                                {
                                    UserTenantView userTenant = new()
                                    {
                                        TenantId = tenantId,
                                        TenantName = tenantName,
                                        IsOwner = isOwner,
                                        TenantLevelRole = tenantLevelRole,
                                        Assets = assetsWithRoles
                                    };
                                    hashSetTenantId.Add(tenantId);
                                    userTenants.Add(userTenant);
                                }
                            }
                            else
                            {
                                // Without roles, tenants are built as the lighter TenantView,
                                // which has no asset list.
                                if (!hashSetTenantId.Contains(tenantId))
                                {
                                    TenantView userTenantView = new()
                                    {
                                        TenantId = tenantId,
                                        TenantName = tenantName,
                                        IsOwner = isOwner,
                                        TenantLevelRole = tenantLevelRole
                                    };
                                    hashSetTenantId.Add(tenantId);
                                    userTenantsView.Add(userTenantView);
                                }
                            }

                        }

                    }
                }

                // The same include value that shaped the loop picks the return type. roles gives
                // UserDetailView with assets, any other value but none gives UserView with tenants
                // only, and none gives UserModel.
                if (include != IncludeProps.none)
                {
                    if (include == IncludeProps.roles)
                    {
                        UserDetailView userDetail = new()
                        {
                            UserId = userId,
                            Tenants = userTenants
                        };
                        return userDetail;
                    }
                    else
                    {
                        UserView userView = new()
                        {
                            UserId = userId,
                            Tenants = userTenantsView
                        };
                        return userView;
                    }
                }
                else
                {
                    UserModel user = new()
                    {
                        UserId = userId
                    };
                    return user;
                }
            }
            else
            {
                // Callers must handle null as the "no rows for this user and tenant admin" result.
                return null;
            }
        }

        /// <summary>
        /// Get Users
        /// retrieving the user details for the User's list.
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="include"></param>
        /// <param name="tenantsId"></param>
        /// <param name="rolesId"></param>
        /// <param name="assetsId"></param>
        /// <param name="orderBy"></param>
        /// <param name="order"></param>
        /// <returns>UserDetails</returns>
        public async Task<UserDetails> GetUsers(int pageNumber, int pageSize, IncludeProps include, Guid tenantsId
            , Guid rolesId, Guid assetsId, OrderByProps orderBy, OrderProps order)
        {
            // Optional parameters are added only when set, so an unfiltered and unpaged call sends
            // an empty dictionary.
            Dictionary<string, object> parameters = new();
            // Paging is sent only when pageNumber is positive and pageSize is from 1 to 99. For
            // example, pageNumber 2 with pageSize 100 sends neither value, and the call goes out
            // without paging parameters.
            if (pageNumber > 0 && pageSize > 0 && pageSize < 100) // To retrieve data on a page basis, both pagesize and page number is required 
            {
                parameters.Add("@PageNumber", pageNumber);
                parameters.Add("@PageSize", pageSize);
            }

            // Guid.Empty means "no filter" for tenant, role and asset alike. Each non-empty id is
            // sent as a string.
            if (tenantsId != Guid.Empty) // filter by tenant id
            {
                parameters.Add("@TenantId", Convert.ToString(tenantsId));
            }

            if (rolesId != Guid.Empty) // filter by role id
            {
                parameters.Add("@RoleId", Convert.ToString(rolesId));
            }

            if (assetsId != Guid.Empty) // filter by asset id
            {
                parameters.Add("@AssetId", Convert.ToString(assetsId));
            }

            // Reuses the asset details procedure from GetUser. The result has one row per user,
            // tenant and asset, plus a TotalCount column read below.
            DataTable usersTable = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.ADMIN_USERS_ASSET_DETAILS_SP);
            // The DataView is there only to sort the rows in memory. ToTable below copies them out
            // in the sorted order.
            DataView dataView = new DataView(usersTable);

            if (include != IncludeProps.none)
            {
                // The Sort text is "<OrderByProps name> <OrderProps name>" taken from the enum
                // names. For example, orderBy UserId gives "UserId " followed by the order name.
                // The name must match a column of the result table.
                if (include != IncludeProps.tenants)
                {
                    dataView.Sort = $"{orderBy} {order}";
                }
                else
                {
                    // When only tenants are included, a RoleName ordering is ignored and rows keep
                    // the order the procedure returned them in.
                    if (orderBy != OrderByProps.RoleName)
                    {
                        dataView.Sort = $"{orderBy} {order}";
                    }
                }
            }
            else
            {
                // With include none, rows are always ordered by UserId, and orderBy is not used.
                dataView.Sort = $"{OrderByProps.UserId} {order}";
            }

            // Replaces the unsorted table with a sorted copy, so the loop below meets users, and
            // so adds them to the result lists, in the requested order.
            usersTable = dataView.ToTable();
            // Stays 0 when the procedure returns no rows, and the matching list is then returned
            // empty.
            int totalCount = 0;
            List<object> listOfUsersWithIncludedAssets = new();
            List<object> listOfUsersWithIncludedTenants = new();
            List<object> listOfUsers = new();
            if (usersTable.Rows.Count > 0)
            {
                // The total comes from the first row's TotalCount, not from counting users here,
                // so it can exceed the number of users on the current page. Every row is expected
                // to carry the same value.
                totalCount = Convert.ToInt32(usersTable.Rows[0]["TotalCount"]);
                // Each user is built once, the first time its id appears. Later rows for that user
                // are skipped because all of them are collected at that point.
                HashSet<Guid?> userHashSet = new();
                foreach (DataRow usersRow in usersTable.Rows)
                {
                    // An empty UserId becomes null, and all such rows collapse into one entry with
                    // a null id.
                    Guid? userId = !Convert.ToString(usersRow["UserId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(usersRow["UserId"])) : null;
                    if (!userHashSet.Contains(userId))
                    {
                        if (include != IncludeProps.none)
                        {
                            // Collects all rows for this user from the sorted table. These rows
                            // feed the tenant grouping below.
                            DataRow[] uniqueUserAssets = usersTable.Select($"UserId = '{userId}'");

                            if (uniqueUserAssets.Count() > 0)
                            {
                                // Tenant dedup is scoped to one user, so two users in the same
                                // tenant each get their own tenant entry.
                                HashSet<Guid?> uniqueTenantHashSet = new();
                                List<UserTenantView> userTenants = new();
                                List<TenantView> userTenantsView = new();
                                foreach (DataRow uniqueUserAsset in uniqueUserAssets)
                                {
                                    Guid? tenantId = !Convert.ToString(uniqueUserAsset["TenantId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(uniqueUserAsset["TenantId"])) : null;
                                    string? tenantLevelRole = !Convert.ToString(uniqueUserAsset[SQLConstants.TENANT_LEVEL_ROLE]).IsNullOrEmpty() ? Convert.ToString(uniqueUserAsset[SQLConstants.TENANT_LEVEL_ROLE]) : null;
                                    // Same case-insensitive owner test as in GetUser. "Owner" in
                                    // any letter case sets isOwner, and an empty role gives false.
                                    bool isOwner = !Convert.ToString(uniqueUserAsset[SQLConstants.TENANT_LEVEL_ROLE]).IsNullOrEmpty() && Convert.ToString(uniqueUserAsset[SQLConstants.TENANT_LEVEL_ROLE]).ToLower() == Convert.ToString(TenantRole.Owner).ToLower();
                                    if (!uniqueTenantHashSet.Contains(tenantId))
                                    {
                                        string? tenantName = !Convert.ToString(uniqueUserAsset["TenantName"]).IsNullOrEmpty() ? Convert.ToString(uniqueUserAsset["TenantName"]) : null;
                                        // The roles level nests assets under each tenant. Any
                                        // other non-none level builds TenantView entries without
                                        // assets.
                                        if (include == IncludeProps.roles)
                                        {
                                            // This user's rows are copied into a temporary table
                                            // so they can be filtered by tenant. uniqueUserAssets
                                            // is non-empty here, which CopyToDataTable needs,
                                            // since it throws on an empty sequence.
                                            DataRow[] uniqueTenants = uniqueUserAssets.CopyToDataTable().Select($"TenantId = '{tenantId}'");
                                            // Asset dedup is per user and tenant. The first row
                                            // for an asset decides its role and permission flags.
                                            HashSet<Guid?> uniqueTenantAndAssetsHashSet = new();
                                            List<AssetDetailView> uniqueAssets = new();
                                            if (uniqueTenants.Count() > 0)
                                            {
                                                foreach (DataRow uniqueTenant in uniqueTenants)
                                                {
                                                    Guid? roleId = !Convert.ToString(uniqueTenant["RoleId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(uniqueTenant["RoleId"])) : null;
                                                    Guid? assetId = !Convert.ToString(uniqueTenant["AssetId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(uniqueTenant["AssetId"])) : null;

                                                    // Rows with no AssetId add no asset, so a tenant
                                                    // with only such rows gets an empty Assets list.
                                                    if (assetId is not null && !uniqueTenantAndAssetsHashSet.Contains(assetId))
                                                    {
                                                        // Split on commas with no trimming. For example,
                                                        // "A,B" becomes ["A","B"], and empty text gives null
                                                        // instead of an empty list.
                                                        string? RlsRole = Convert.ToString(uniqueTenant["RlsRole"]);
                                                        AssetDetailView userAssets = new()
                                                        {
                                                            AssetId = assetId,
                                                            AssetName = Convert.ToString(uniqueTenant["AssetName"]),
                                                            AssetType = Convert.ToString(uniqueTenant["AssetType"]),
                                                            RlsRole = !RlsRole.IsNullOrEmpty() ? RlsRole.Split(",").ToList() : null,
                                                            RoleId = roleId,
                                                            RoleName = Convert.ToString(uniqueTenant["RoleName"]),
                                                            CanCreate = Convert.ToBoolean(uniqueTenant["CanCreate"]),
                                                            CanEdit = Convert.ToBoolean(uniqueTenant["CanEdit"]),
                                                            CanView = Convert.ToBoolean(uniqueTenant["CanView"]),
                                                            CanExport = Convert.ToBoolean(uniqueTenant["CanExport"])
                                                        };
                                                        uniqueTenantAndAssetsHashSet.Add(assetId);
                                                        uniqueAssets.Add(userAssets);
                                                    }
                                                }
                                                if (!uniqueTenantHashSet.Contains(tenantId))
                                                {
                                                    UserTenantView userTenant = new()
                                                    {
                                                        TenantId = tenantId,
                                                        TenantName = tenantName,
                                                        IsOwner = isOwner,
                                                        TenantLevelRole = tenantLevelRole,
                                                        Assets = uniqueAssets
                                                    };
                                                    uniqueTenantHashSet.Add(tenantId);
                                                    userTenants.Add(userTenant);
                                                }
                                            }
                                            else
                                            {
                                                if (!uniqueTenantHashSet.Contains(tenantId))
                                                {
                                                    UserTenantView userTenant = new()
                                                    {
                                                        TenantId = tenantId,
                                                        TenantName = tenantName,
                                                        IsOwner = isOwner,
                                                        TenantLevelRole = tenantLevelRole,
                                                        Assets = new List<AssetDetailView>()
                                                    };
                                                    uniqueTenantHashSet.Add(tenantId);
                                                    userTenants.Add(userTenant);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (!uniqueTenantHashSet.Contains(tenantId))
                                            {
                                                TenantView userTenantView = new()
                                                {
                                                    TenantId = tenantId,
                                                    TenantName = tenantName,
                                                    IsOwner = isOwner,
                                                    TenantLevelRole = tenantLevelRole
                                                };
                                                uniqueTenantHashSet.Add(tenantId);
                                                userTenantsView.Add(userTenantView);
                                            }
                                        }
                                    }
                                }
                                // userHashSet is updated only at this point. If the user were not
                                // added, later rows for the same id would build the user again.
                                if (include == IncludeProps.roles)
                                {
                                    if (!userHashSet.Contains(userId))
                                    {
                                        UserDetailView uniqueUserWithIncludedTenant = new()
                                        {
                                            UserId = userId,
                                            Tenants = userTenants
                                        };
                                        userHashSet.Add(userId);
                                        listOfUsersWithIncludedAssets.Add(uniqueUserWithIncludedTenant);
                                    }
                                }
                                else
                                {
                                    if (!userHashSet.Contains(userId))
                                    {
                                        UserView uniqueUserWithIncludedTenants = new()
                                        {
                                            UserId = userId,
                                            Tenants = userTenantsView
                                        };
                                        userHashSet.Add(userId);
                                        listOfUsersWithIncludedTenants.Add(uniqueUserWithIncludedTenants);
                                    }
                                }

                            }
                            else
                            {
                                if (include == IncludeProps.roles)
                                {
                                    if (!userHashSet.Contains(userId))
                                    {
                                        UserDetailView uniqueUserWithIncludedTenant = new()
                                        {
                                            UserId = userId,
                                            Tenants = new List<UserTenantView>()
                                        };
                                        userHashSet.Add(userId);
                                        listOfUsersWithIncludedAssets.Add(uniqueUserWithIncludedTenant);
                                    }
                                }
                                else
                                {
                                    if (!userHashSet.Contains(userId))
                                    {
                                        UserView uniqueUserWithIncludedTenant = new()
                                        {
                                            UserId = userId,
                                            Tenants = new List<TenantView>()
                                        };
                                        userHashSet.Add(userId);
                                        listOfUsersWithIncludedTenants.Add(uniqueUserWithIncludedTenant);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // With include none, only ids are returned. One UserModel is built per
                            // distinct user id, in sorted UserId order.
                            if (!userHashSet.Contains(userId))
                            {
                                UserModel user = new()
                                {
                                    UserId = userId
                                };
                                userHashSet.Add(userId);
                                listOfUsers.Add(user);
                            }
                        }
                    }
                }
            }
            // Only the list that matches include was filled during the loop. The other two stay
            // empty and are dropped.
            if (include != IncludeProps.none)
            {
                if (include == IncludeProps.roles)
                {
                    return new UserDetails
                    {
                        TotalCount = totalCount,
                        UserList = listOfUsersWithIncludedAssets
                    };
                }
                else
                {
                    return new UserDetails
                    {
                        TotalCount = totalCount,
                        UserList = listOfUsersWithIncludedTenants
                    };
                }
            }
            else
            {
                return new UserDetails
                {
                    TotalCount = totalCount,
                    UserList = listOfUsers
                };
            }
        }
        #endregion

        #region Create
        /// <summary>
        /// Creates a user
        /// Inserts a record in the user table and user_role_mapping table
        /// </summary>
        /// <param name="newUser"></param>
        /// <returns>Number of rows affected for success else returns 0</returns>
        public async Task<int> CreateUser(UserMapping newUser)
        {

            // Ids are sent as lowercase strings. An empty RlsRole is sent as null, and a
            // DynamicDatasetId with no value is sent as null.
            Dictionary<string, object> parameters = new()
            {
                { "@UserId", Convert.ToString(newUser.UserId).ToLower() },
                { "@RoleId", Convert.ToString(newUser.RoleId).ToLower() },
                { "@TenantId", Convert.ToString(newUser.TenantId).ToLower() },
                { "@AssetId", Convert.ToString(newUser.AssetId).ToLower() },
                { "@RlsRole", !Convert.ToString(newUser.RlsRole).IsNullOrEmpty() ? newUser.RlsRole : null },
                { "@StatementType", SQLConstants.INSERT },
                { "@DynamicDatasetId", newUser.DynamicDatasetId.HasValue ? Convert.ToString(newUser.DynamicDatasetId.Value).ToLower() : null },
            };
            // Runs the users procedure with @StatementType set to INSERT. DeleteUser calls the
            // same procedure with DELETE.
            int rowsAffected = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USERS_SP);
            // The count is passed back exactly as ExecuteWriteProcedure returned it. No check or
            // conversion happens here.
            return rowsAffected;
        }
        #endregion

        #region Delete

        /// <summary>
        /// Deletes a user
        /// Deletes the user from user table and related role mappings from user_role_mapping table
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="tenantAdminId"></param>
        /// <returns>None</returns>
        public async Task DeleteUser(Guid userId, string tenantAdminId)
        {
            // Uses the same users procedure and parameter names as CreateUser, with DELETE as the
            // statement type and the tenant admin id in place of the mapping fields.
            Dictionary<string, object> parameters = new()
            {
                { "@UserId", Convert.ToString(userId).ToLower() },
                { "@TenantAdminId", tenantAdminId },
                { "@StatementType", SQLConstants.DELETE }
            };
            // Any result from ExecuteWriteProcedure is discarded, so callers cannot tell from the
            // return value how many rows were removed.
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USERS_SP);
        }

        #endregion

        #region Assign Role and Tenant
        /// <summary>
        /// Assign role and tenant to user by inserting record in user_role_mapping table
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roleId"></param>
        /// <param name="tenantId"></param>
        /// <param name="assetId"></param>
        /// <param name="rlsRole"></param>
        /// <param name="DynamicDatasetId"></param>
        /// <returns>Number of rows affected for success else returns 0</returns>

        public async Task<int> AssignRoleTenant(Guid userId, Guid roleId, Guid tenantId, Guid assetId, string rlsRole, Guid? DynamicDatasetId)
        {
            // Mirrors CreateUser's parameter set but runs the role mappings procedure, adding a
            // mapping for an existing user.
            Dictionary<string, object> parameters = new()
            {
                { "@UserId", Convert.ToString(userId).ToLower() },
                { "@RoleId", Convert.ToString(roleId).ToLower() },
                { "@TenantId", Convert.ToString(tenantId).ToLower() },
                { "@AssetId", Convert.ToString(assetId).ToLower() },
                { "@RlsRole", !Convert.ToString(rlsRole).IsNullOrEmpty() ? rlsRole : null },
                { "@StatementType", SQLConstants.INSERT },
                { "@DynamicDatasetId", Convert.ToString(DynamicDatasetId).ToLower() }
            };
            // Returns the write count from the role mappings procedure unchanged.
            int rowsAffected = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USER_ROLE_MAPPINGS_SP);
            return rowsAffected;
        }

        /// <summary>
        /// Updating Dynamic Dataset ID for the Asset
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="dynamicDatasetId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<AssetResponseModel> UpdateDynamicDatasetIdForAsset(Guid assetId, Guid dynamicDatasetId, Guid userId)
        {
            // Unlike most methods here, the ids go in as Guid values rather than lowercase
            // strings.
            Dictionary<string, object> parameters = new()
            {
                { "@AssetId", assetId },
                { "@DynamicDatasetId", dynamicDatasetId },
                { "@UserId", userId },
                { "@StatementType", SQLConstants.UPDATE }
            };

            // This update is run as a read, because the procedure returns the updated asset row
            // that is parsed below.
            DataTable returnedAsset = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.UPDATE_DYNAMIC_DATASET_ID_SP);
            // Needs at least one returned row. An empty table makes the Rows[0] indexer throw.
            DataRow row = returnedAsset.Rows[0];

            // Both returned columns must hold valid GUID text, or Guid.Parse throws a
            // FormatException.
            AssetResponseModel result = new AssetResponseModel
            {
                AssetId = Guid.Parse(row["AssetId"].ToString()),
                DynamicDatasetId = Guid.Parse(row["DynamicDatasetId"].ToString())
            };
            return result;
        }

        /// <summary>
        /// Deleting Dynamic Dataset ID for the Asset
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task DeleteDynamicDatasetIdForAsset(Guid assetId, Guid userId)
        {
            // Same procedure as the update, with DELETE as the statement type. Ids are sent as
            // lowercase strings here.
            Dictionary<string, object> parameters = new()
            {
                { "@AssetId", Convert.ToString(assetId).ToLower() },
                { "@UserId", Convert.ToString(userId).ToLower() },
                { "@StatementType", SQLConstants.DELETE }
            };
            // No result is read back, so callers get no confirmation of what was removed.
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.UPDATE_DYNAMIC_DATASET_ID_SP);
        }
        #endregion

        #region Deprive

        /// <summary>
        /// Deprive a role and tenant for a user
        /// Deletes the role and tenant mappings from user_role_mapping table
        /// for a user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="tenantId"></param>
        /// <param name="assetsWithRoles"></param>
        /// <returns>None</returns>

        public async Task DepriveRoleTenant(Guid userId, Guid tenantId, List<AssetView> assetsWithRoles)
        {
            // Builds a one-column table of asset ids, passed whole as the @AssetsWithRolesTable
            // parameter. An empty list still sends the table, with the column but no rows.
            DataTable assetIdDataTable = new DataTable();
            assetIdDataTable.Columns.Add("AssetId", typeof(string));
            foreach (AssetView asset in assetsWithRoles)
            {
                // Each id is added as Convert.ToString text. Only AssetId is read from each
                // AssetView.
                assetIdDataTable.Rows.Add(Convert.ToString(asset.AssetId));
            }
            // userId and tenantId go in as Guid values, with DELETE as the statement type on the
            // role mappings procedure.
            Dictionary<string, object> parameters = new()
            {
                { "@UserId", userId },
                { "@TenantId", tenantId },
                { "@AssetsWithRolesTable", assetIdDataTable },
                { "@StatementType", SQLConstants.DELETE }
            };
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USER_ROLE_MAPPINGS_SP);
        }
        #endregion

        /// <summary>
        /// Refreshing Assets in Asset Table
        /// </summary>
        /// <param name="assets"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task RefreshAssets(DataTable assets, Guid tenantId)
        {
            // The caller's DataTable goes in unchanged, so its columns must already match what the
            // asset procedure expects. Parameter names come from SQLConstants rather than
            // literals.
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.REFRESHED_ASSETS, assets },
                { SQLConstants.TENANT_ID, tenantId },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
            };
            // Runs the asset procedure with INSERT, scoped to the given tenant.
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.ASSET_SP);
        }

        /// <summary>
        /// Fetching assets from User Role Mapping table for a user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<Dictionary<Guid, Guid>> GetAssetFromUserRoleMapping(Guid userId, Guid tenantId)
        {
            // Uses SELECT on the same role mappings procedure that AssignRoleTenant and
            // DepriveRoleTenant write through.
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.USER_ID, Convert.ToString(userId) },
                { SQLConstants.TENANT_ID, Convert.ToString(tenantId) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT }
            };
            DataTable assets = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.USER_ROLE_MAPPINGS_SP);
            // Keyed by asset id with the role id as value. For example, rows (A1, R1) and (A2, R1)
            // give {A1: R1, A2: R1}.
            Dictionary<Guid, Guid> mappingWithAssetAsKey = new Dictionary<Guid, Guid>();
            if (assets.Rows.Count > 0)
            {
                foreach (DataRow asset in assets.Rows)
                {
                    // Dictionary.Add throws an ArgumentException if two rows carry the same
                    // AssetId. Each AssetId and RoleId must be valid GUID text.
                    mappingWithAssetAsKey.Add(Guid.Parse(Convert.ToString(asset["AssetId"])), Guid.Parse(Convert.ToString(asset["RoleId"])));
                }
            }
            // Returns an empty dictionary, not null, when the user has no mappings in the tenant.
            return mappingWithAssetAsKey;
        }



        /// <summary>
        /// Getting User Details
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<List<UserTenantRoleDetail>> GetUserDetails(Guid userId)
        {
            // The user id is passed as a Guid and is the only parameter.
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.USER_ID, userId }
            };
            // Reads one row per tenant the user belongs to, with its service principal profile and
            // role.
            DataTable results = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.SERVICE_PRINCIPAL_PROFILE_SP);
            List<UserTenantRoleDetail> userModelList = new List<UserTenantRoleDetail>();

            if (results.Rows.Count > 0)
            {
                foreach (DataRow result in results.Rows)
                {
                    // UserId, TenantId and ServicePrincipalProfileId must parse as GUIDs.
                    // CapacityId may be empty, which gives null.
                    userModelList.Add(new UserTenantRoleDetail
                    {
                        UserId = Guid.Parse(Convert.ToString(result["UserId"])),
                        TenantId = Guid.Parse(Convert.ToString(result["TenantId"])),
                        TenantName = Convert.ToString(result["TenantName"]),
                        ServicePrincipalProfileId = Guid.Parse(Convert.ToString(result["ServicePrincipalProfileId"])),
                        CapacityId = !Convert.ToString(result["CapacityId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(result["CapacityId"])) : null,
                        RoleName = Convert.ToString(result["RoleName"])
                    });

                }
                return userModelList;
            }
            // With no rows this returns null instead of an empty list, unlike
            // GetAssetFromUserRoleMapping, so callers must check for null.
            return null;
        }
    }
}
