/*
 * Reads and writes groups, their user memberships and their asset mappings by calling three stored
 * procedures through the injected IExecuteProcedure: one for group rows, one for user-group links
 * and one for asset-group links. Every method builds a dictionary of named parameters and awaits
 * the same ExecuteReadProcedure call, even for inserts, updates and deletes. A statement type
 * value tells apart the select, insert, update and delete calls made to the same procedure. Result
 * rows come back as a DataTable and are mapped column by column into models, with GUID text parsed
 * by Guid.Parse. No state is kept between calls besides the procedure executor.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Helpers;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class GroupRepository : IGroupRepository
    {
        /// <summary>
        /// The only dependency; each method passes its parameters and procedure name through it and
        /// reads back the DataTable it returns.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure;

        public GroupRepository(IExecuteProcedure iexecuteProcedure)
        {
            _executeProcedure = iexecuteProcedure;
        }

        /// <summary>
        /// This method is used to get details of all groups in a tenant
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<List<GroupModel>> GetGroups(Guid tenantId)
        {
            // Only the statement type and tenant are sent, so the procedure is asked for every
            // group of that tenant; GetGroup calls the same procedure and adds the group id.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT },
                { SQLConstants.TENANT_ID, tenantId.ToString().ToLower() }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.GROUP_DETAILS_SP);

            List<GroupModel> groupList = new();
            // An empty result yields an empty list, not null or an exception.
            if (dataTable.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // Convert.ToString turns a DBNull cell into an empty string, which is why
                    // RoleId is tested for emptiness before parsing and becomes null when absent;
                    // GroupId and TenantId are parsed without that check, so an empty or non-GUID
                    // value there throws FormatException.
                    groupList.Add(new GroupModel
                    {
                        GroupId = Guid.Parse(Convert.ToString(dataRow["GroupId"]).ToLower()),
                        TenantId = Guid.Parse(Convert.ToString(dataRow["TenantId"]).ToLower()),
                        RoleId = !Convert.ToString(dataRow["RoleId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(dataRow["RoleId"]).ToLower()) : null,
                        DisplayName = Convert.ToString(dataRow["DisplayName"]),
                        Description = Convert.ToString(dataRow["Description"])
                    });
                }
            }

            return groupList;
        }

        /// <summary>
        /// This method gets group details of a particular group
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<GroupModel> GetGroup(Guid tenantId, Guid groupId)
        {
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT },
                { SQLConstants.TENANT_ID, tenantId.ToString().ToLower() },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.GROUP_DETAILS_SP);

            // Only the first row is used if several come back; no row at all is reported as an
            // HTTP 404 through HttpRequestException, unlike RoleRepository.GetRole, which returns
            // null.
            if (dataTable.Rows.Count > 0)
            {
                return new GroupModel
                {
                    GroupId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["GroupId"]).ToLower()),
                    TenantId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["TenantId"]).ToLower()),
                    RoleId = !Convert.ToString(dataTable.Rows[0]["RoleId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(dataTable.Rows[0]["RoleId"]).ToLower()) : null,
                    DisplayName = Convert.ToString(dataTable.Rows[0]["DisplayName"]),
                    Description = Convert.ToString(dataTable.Rows[0]["Description"])
                };
            }
            else
            {
                // Callers can read the 404 from the exception's StatusCode property to shape their
                // response.
                throw new HttpRequestException(MessageConstants.GROUP_NOT_FOUND, null, statusCode: HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// This method creates a new group
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        public async Task<GroupModel> CreateGroup(Guid tenantId, GroupCreateRequest group)
        {
            // RoleId is optional: when it has no value the null-conditional chain stores null in
            // the dictionary instead of a GUID string. No group id is sent, so the GroupId in the
            // result comes from the row the procedure returns.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT },
                { SQLConstants.TENANT_ID, tenantId.ToString().ToLower() },
                { SQLConstants.ROLE_ID, group.RoleId?.ToString().ToLower() },
                { SQLConstants.DISPLAY_NAME, group.DisplayName },
                { SQLConstants.DESCRIPTION, group.Description }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.GROUP_DETAILS_SP);

            // The insert is expected to return the stored row; an empty result is treated as a
            // failed insert and raised as HTTP 500 with the rollback message.
            if (dataTable.Rows.Count > 0)
            {
                return new GroupModel
                {
                    GroupId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["GroupId"]).ToLower()),
                    TenantId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["TenantId"]).ToLower()),
                    RoleId = !Convert.ToString(dataTable.Rows[0]["RoleId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(dataTable.Rows[0]["RoleId"]).ToLower()) : null,
                    DisplayName = Convert.ToString(dataTable.Rows[0]["DisplayName"]),
                    Description = Convert.ToString(dataTable.Rows[0]["Description"])
                };
            }
            else
            {
                throw new HttpRequestException(MessageConstants.INSERTION_SQL_ROLLBACK_ERROR, null, statusCode: HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// This method updates an existing group
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="groupId"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        public async Task<GroupModel> UpdateGroup(Guid tenantId, Guid groupId, GroupUpdateRequest group)
        {
            // Same parameters as CreateGroup plus GROUP_ID to pick the row; a null RoleId goes
            // through as null, and the caller gets back the returned row, not the request.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.UPDATE },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() },
                { SQLConstants.TENANT_ID, tenantId.ToString().ToLower() },
                { SQLConstants.ROLE_ID, group.RoleId?.ToString().ToLower() },
                { SQLConstants.DISPLAY_NAME, group.DisplayName },
                { SQLConstants.DESCRIPTION, group.Description }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.GROUP_DETAILS_SP);

            // Any empty result, whatever its cause, is reported as HTTP 500 with the update
            // rollback message rather than as a 404.
            if (dataTable.Rows.Count > 0)
            {
                return new GroupModel
                {

                    GroupId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["GroupId"]).ToLower()),
                    TenantId = Guid.Parse(Convert.ToString(dataTable.Rows[0]["TenantId"]).ToLower()),
                    RoleId = !Convert.ToString(dataTable.Rows[0]["RoleId"]).IsNullOrEmpty() ? Guid.Parse(Convert.ToString(dataTable.Rows[0]["RoleId"]).ToLower()) : null,
                    DisplayName = Convert.ToString(dataTable.Rows[0]["DisplayName"]),
                    Description = Convert.ToString(dataTable.Rows[0]["Description"])
                };
            }
            else
            {
                throw new HttpRequestException(MessageConstants.UPDATION_SQL_ROLLBACK_ERROR, null, statusCode: HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// This method deletes a group based on Id
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task DeleteGroup(Guid groupId)
        {
            // Only the group id is sent, with no tenant, so the group is identified by its id
            // alone.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.DELETE },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() }
            };

            // The returned table is discarded; the method completes without confirming that a row
            // was removed.
            await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.GROUP_DETAILS_SP);
        }

        /// <summary>
        /// This method gets all users present in a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<List<Guid>> GetGroupUsers(Guid groupId)
        {
            // Selects on the user-group procedure with only a group id; each returned row
            // contributes its UserId, and no rows gives an empty list.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.USER_GROUP_OPERATION_SP);

            List<Guid> userIds = new List<Guid>();
            if (dataTable.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    userIds.Add(Guid.Parse(Convert.ToString(dataRow["UserId"]).ToLower()));
                }
            }

            return userIds;
        }

        /// <summary>
        /// This method adds users to a group
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="groupId"></param>
        /// <param name="users"></param>
        /// <returns></returns>
        public async Task<UserGroupResponse> AddUsersToGroup(Guid tenantId, Guid groupId, DataTable users)
        {
            // The users DataTable is passed as a single parameter value under USER_GROUP_LIST, so
            // its columns must match what the procedure expects; the rows the procedure returns
            // are read below as users that could not be added.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT },
                { SQLConstants.TENANT_ID, tenantId.ToString().ToLower() },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() },
                { SQLConstants.USER_GROUP_LIST, users }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.USER_GROUP_OPERATION_SP);

            if (dataTable.Rows.Count > 0)
            {
                // SuccessCount is the sent count minus the returned count, e.g. 5 users sent and 2
                // rows back gives 3.
                UserGroupResponse response = new UserGroupResponse
                {
                    SuccessCount = users.Rows.Count - dataTable.Rows.Count
                };
                // If every sent user comes back, none were added, so the status is Failure; fewer
                // coming back, as in the 2-of-5 case, is PartialSuccess.
                if (dataTable.Rows.Count == users.Rows.Count)
                {
                    response.Status = GroupAssignmentResponseErrorStatus.Failure;
                }
                else
                {
                    response.Status = GroupAssignmentResponseErrorStatus.PartialSuccess;
                }

                // The UserId of each returned row goes into UnsuccessfulUsers, so the caller can
                // tell which ids failed.
                List<Guid> userIds = new List<Guid>();
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    userIds.Add(Guid.Parse(Convert.ToString(dataRow["UserId"]).ToLower()));
                }

                response.Error = new UserGroupResponseError
                {
                    UnsuccessfulUsers = userIds,
                };
                
                return response;
            }
            else
            {
                // No returned rows counts every sent user as added, e.g. 5 sent gives Success with
                // SuccessCount 5, and an empty users table gives Success with 0.
                return new UserGroupResponse
                {
                    Status = GroupAssignmentResponseErrorStatus.Success,
                    SuccessCount = users.Rows.Count
                };
            }
        }

        /// <summary>
        /// This method removes users from a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="users"></param>
        /// <returns></returns>
        public async Task RemoveUsersFromGroup(Guid groupId, DataTable users)
        {
            // Uses the same USER_GROUP_LIST table parameter as the add, under the delete statement
            // type; no result is read, so there is no per-user outcome.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.DELETE },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() },
                { SQLConstants.USER_GROUP_LIST, users }
            };

            await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.USER_GROUP_OPERATION_SP);
        }

        /// <summary>
        /// This method returns a list of assets present in a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<List<AssetGroup>> GetGroupAssets(Guid groupId)
        {
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.ASSET_GROUP_OPERATION_SP);

            List<AssetGroup> assetList = new();
            if(dataTable.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // Nullable columns are handled field by field: an empty DatasetId becomes
                    // null, and BindedDatasetId is kept as lowercase text rather than parsed.
                    // AssetId and RoleId are parsed without a check and throw on empty. RlsRole is
                    // a comma-separated cell split into a list, e.g. "Sales,East" gives
                    // ["Sales","East"], and empty gives an empty list; items are not trimmed, so
                    // "Sales, East" keeps the leading space on " East".
                    assetList.Add(new AssetGroup
                    {
                        AssetId = Guid.Parse(Convert.ToString(dataRow["AssetId"]).ToLower()),
                        AssetName = Convert.ToString(dataRow["AssetName"]),
                        AssetType = Convert.ToString(dataRow["AssetType"]),
                        DatasetId = Convert.ToString(dataRow["DatasetId"]).IsNullOrEmpty() ? null : Guid.Parse(Convert.ToString(dataRow["DatasetId"]).ToLower()),
                        BindedDatasetId = Convert.ToString(dataRow["BindedDatasetId"]).IsNullOrEmpty() ? null : Convert.ToString(dataRow["BindedDatasetId"]).ToLower(),
                        RoleId = Guid.Parse(Convert.ToString(dataRow["RoleId"]).ToLower()),
                        RoleName = Convert.ToString(dataRow["RoleName"]),
                        RlsRole = Convert.ToString(dataRow["RlsRole"]).IsNullOrEmpty() ? new() : Convert.ToString(dataRow["RlsRole"]).Split(",").ToList()
                    });
                }
            }

            return assetList;
        }

        /// <summary>
        /// This method adds a list of assets to a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="assets"></param>
        /// <returns></returns>
        public async Task<List<Guid>> AddAssetsToGroup(Guid tenantId, Guid groupId, DataTable assets)
        {
            // The assets table goes under ASSET_GROUP_ROLE_LIST, while removal uses
            // ASSET_GROUP_LIST, so the two calls hand the procedure different table parameters.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT },
                { SQLConstants.TENANT_ID, tenantId.ToString().ToLower() },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() },
                { SQLConstants.ASSET_GROUP_ROLE_LIST, assets }
            };

            DataTable dataTable = await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.ASSET_GROUP_OPERATION_SP);
            List<Guid> assetIds = new();
            // There is no row-count guard here: an empty result gives an empty list, and the
            // AssetId of every returned row is collected as it is.
            foreach(DataRow dataRow in dataTable.Rows)
            {
                assetIds.Add(Guid.Parse(Convert.ToString(dataRow["AssetId"]).ToLower()));
            }

            return assetIds;
        }

        /// <summary>
        /// This method is used to update the Role Id for a group-asset mapping
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="groupId"></param>
        /// <param name="assetId"></param>
        /// <param name="roleId"></param>
        /// <param name="rlsRole"></param>
        /// <returns></returns>
        public async Task UpdateAssetDetailsOfGroup(Guid tenantId, Guid groupId, Guid assetId, Guid roleId, string rlsRole)
        {
            // A roleId equal to Guid.Empty is converted to null, so Guid.Empty is how a caller
            // sends no role value; rlsRole is forwarded unchanged, null included.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.UPDATE },
                { SQLConstants.TENANT_ID, tenantId.ToString().ToLower() },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() },
                { SQLConstants.ASSET_ID, assetId.ToString().ToLower() },
                { SQLConstants.ROLE_ID, roleId.Equals(Guid.Empty) ? null : roleId.ToString().ToLower() },
                { SQLConstants.RLS_ROLE, rlsRole }
            };

            // The result is ignored, so nothing confirms that the group-asset mapping existed.
            await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.ASSET_GROUP_OPERATION_SP);
        }

        /// <summary>
        /// This method removes assets from a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="assets"></param>
        /// <returns></returns>
        public async Task RemoveAssetsFromGroup(Guid groupId, DataTable assets)
        {
            // Identifies the links by group id and the ASSET_GROUP_LIST table only, with no
            // tenant.
            Dictionary<string, object> paramList = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.DELETE },
                { SQLConstants.GROUP_ID, groupId.ToString().ToLower() },
                { SQLConstants.ASSET_GROUP_LIST, assets }
            };

            // No result is read; the call completes without reporting which assets were removed.
            await _executeProcedure.ExecuteReadProcedure(paramList, SQLConstants.ASSET_GROUP_OPERATION_SP);
        }
    }
}
