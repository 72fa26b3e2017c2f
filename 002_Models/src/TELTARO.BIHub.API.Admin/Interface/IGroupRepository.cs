/*
 * Declares group storage per tenant: create, read, update and delete groups, manage their user
 * members, and manage their asset assignments with a role and an RLS role. Users and assets for
 * bulk add and remove arrive as DataTables. Asset updates take one RLS role string, and adding
 * assets returns a list of Guids.
 */
using TELTARO.BIHub.API.Admin.Models;
using System.Data;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IGroupRepository
    {
        Task<List<GroupModel>> GetGroups(Guid tenantId);
        Task<GroupModel> GetGroup(Guid tenantId, Guid groupId);
        Task<GroupModel?> CreateGroup(Guid tenantId, GroupCreateRequest group);
        Task<GroupModel?> UpdateGroup(Guid tenantId, Guid groupId, GroupUpdateRequest group);
        Task DeleteGroup(Guid groupId);
        Task<List<Guid>> GetGroupUsers(Guid groupId);
        Task<UserGroupResponse> AddUsersToGroup(Guid tenantId, Guid groupId, DataTable users);
        Task<List<AssetGroup>?> GetGroupAssets(Guid groupId);
        Task RemoveUsersFromGroup(Guid groupId, DataTable users);
        Task<List<Guid>> AddAssetsToGroup(Guid tenantId, Guid groupId, DataTable assets);
        Task UpdateAssetDetailsOfGroup(Guid tenantId, Guid groupId, Guid assetId, Guid roleId, string rlsRole);
        Task RemoveAssetsFromGroup(Guid groupId, DataTable assets);
    }
}
