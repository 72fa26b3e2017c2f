/*
 * Declares group operations for callers, matching the repository's members with different argument
 * and result types. Users and assets arrive as lists, assets carry a role type, and
 * UpdateAssetDetailsOfGroup takes a list of RLS roles. AddAssetsToGroup returns an
 * AssetGroupResponse rather than a list of Guids.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IGroupService
    {
        Task<List<GroupModel>> GetGroups(Guid tenantId);
        Task<GroupModel> GetGroup(Guid tenantId, Guid groupId);
        Task<GroupModel?> CreateGroup(Guid tenantId, GroupCreateRequest group);
        Task<GroupModel?> UpdateGroup(Guid tenantId, Guid groupId, GroupUpdateRequest group);
        Task DeleteGroup(Guid groupId);
        Task<List<Guid>> GetGroupUsers(Guid groupId);
        Task<UserGroupResponse> AddUsersToGroup(Guid tenantId, Guid groupId, List<Guid> users);
        Task RemoveUsersFromGroup(Guid groupId, List<Guid> users);
        Task<List<AssetGroup>?> GetGroupAssets(Guid groupId);
        Task<AssetGroupResponse> AddAssetsToGroup(Guid tenantId, Guid groupId, List<AssetRoleType> assets);
        Task UpdateAssetDetailsOfGroup(Guid tenantId, Guid groupId, Guid assetId, Guid roleId, List<string> rlsRoles);
        Task RemoveAssetsFromGroup(Guid groupId, List<Guid> assets);
    }
}
