/*
 * Manages a tenant's groups, their member users and the assets assigned to them, each asset with a
 * role and row-level-security roles, and delegates storage to the group repository. Most methods
 * pass straight through. Methods that send lists turn them into DataTables of string cells,
 * because the repository takes tables rather than lists. Adding assets also turns the repository's
 * list of failed asset ids into a status with counts. RLS role lists are flattened to one
 * comma-joined string, or to null when they are empty.
 */
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.IdentityModel.Tokens;
using System.Data;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class GroupService : IGroupService
    {
        private readonly IGroupRepository _groupRepository;

        public GroupService(IGroupRepository groupRepository)
        {
            _groupRepository = groupRepository;
        }

        public async Task<List<GroupModel>> GetGroups(Guid tenantId)
        {
            return await _groupRepository.GetGroups(tenantId);
        }

        public async Task<GroupModel> GetGroup(Guid tenantId, Guid groupId)
        {
            return await _groupRepository.GetGroup(tenantId, groupId);
        }

        public async Task<GroupModel?> CreateGroup(Guid tenantId, GroupCreateRequest group)
        {
            return await _groupRepository.CreateGroup(tenantId, group);
        }

        public async Task<GroupModel?> UpdateGroup(Guid tenantId, Guid groupId, GroupUpdateRequest group)
        {
            return await _groupRepository.UpdateGroup(tenantId, groupId, group);
        }

        /// <summary>
        /// Unlike get, create and update, deletion and the membership calls take no tenant id; the
        /// group id alone selects the group.
        /// </summary>
        public async Task DeleteGroup(Guid groupId)
        {
            await _groupRepository.DeleteGroup(groupId);
        }

        public async Task<List<Guid>> GetGroupUsers(Guid groupId)
        {
            return await _groupRepository.GetGroupUsers(groupId);
        }

        public async Task<UserGroupResponse> AddUsersToGroup(Guid tenantId, Guid groupId, List<Guid> users)
        {
            // Users reach the repository as a one-column table named UserId, and its
            // UserGroupResponse is returned as is.
            return await _groupRepository.AddUsersToGroup(tenantId, groupId, IdTable("UserId", users));
        }

        public async Task RemoveUsersFromGroup(Guid groupId, List<Guid> users)
        {
            await _groupRepository.RemoveUsersFromGroup(groupId, IdTable("UserId", users));
        }

        public async Task<List<AssetGroup>?> GetGroupAssets(Guid groupId)
        {
            return await _groupRepository.GetGroupAssets(groupId);
        }

        public async Task<AssetGroupResponse> AddAssetsToGroup(Guid tenantId, Guid groupId, List<AssetRoleType> assets)
        {
            // Each asset becomes one row with three string columns in this order: AssetId, RoleId,
            // RlsRole.
            DataTable assetTable = new DataTable();
            assetTable.Columns.Add("AssetId", typeof(string));
            assetTable.Columns.Add("RoleId", typeof(string));
            assetTable.Columns.Add("RlsRole", typeof(string));
            foreach (AssetRoleType asset in assets)
            {
                // A null or empty RLS list gives a null cell rather than an empty string. For
                // example, ["Sales","HR"] becomes "Sales,HR".
                assetTable.Rows.Add(Convert.ToString(asset.AssetId), Convert.ToString(asset.RoleId), asset.RlsRole.IsNullOrEmpty() ? null : string.Join(",", asset.RlsRole));
            }

            // The repository returns the ids of the assets it could not add. An empty list means
            // every asset was added.
            List<Guid> unsuccessfulAssets = await _groupRepository.AddAssetsToGroup(tenantId, groupId, assetTable);
            // With 5 assets and 2 failures, Status is PartialSuccess, SuccessCount is 3 and Error
            // lists the 2 ids. With 0 failures the result is Success with a null Error, and with 5
            // failures it is Failure. An empty asset list counts as Success with 0 added.
            return new AssetGroupResponse
            {
                Status = unsuccessfulAssets.Count == 0 ? GroupAssignmentResponseErrorStatus.Success
                    : unsuccessfulAssets.Count == assets.Count ? GroupAssignmentResponseErrorStatus.Failure : GroupAssignmentResponseErrorStatus.PartialSuccess,
                SuccessCount = assets.Count - unsuccessfulAssets.Count,
                Error = unsuccessfulAssets.Count == 0 ? null : new AssetGroupResponseError { UnsuccessfulAssets = unsuccessfulAssets }
            };
        }

        public async Task UpdateAssetDetailsOfGroup(Guid tenantId, Guid groupId, Guid assetId, Guid roleId, List<string> rlsRoles)
        {
            // The RLS roles are flattened exactly as in AddAssetsToGroup: comma-joined, or null
            // when the list is null or empty.
            await _groupRepository.UpdateAssetDetailsOfGroup(tenantId, groupId, assetId, roleId, rlsRoles.IsNullOrEmpty() ? null : string.Join(",", rlsRoles));
        }

        public async Task RemoveAssetsFromGroup(Guid groupId, List<Guid> assets)
        {
            await _groupRepository.RemoveAssetsFromGroup(groupId, IdTable("AssetId", assets));
        }

        /// <summary>
        /// Builds a one-column table with the column named by the caller and one text row per id,
        /// in list order. An empty list gives the column and no rows.
        /// </summary>
        private static DataTable IdTable(string columnName, List<Guid> ids)
        {
            DataTable idTable = new DataTable();
            idTable.Columns.Add(columnName, typeof(string));
            ids.ForEach(id => idTable.Rows.Add(Convert.ToString(id)));
            return idTable;
        }
    }
}
