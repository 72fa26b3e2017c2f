/*
 * Defines user storage: paged reads with filters and ordering, creating and deleting users,
 * assigning and removing tenant roles per asset with an RLS role and dynamic dataset, and
 * refreshing assets from a DataTable. GetUser returns object and takes IncludeProps.
 */
using System.Data;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IUserRepository
    {
        Task<object> GetUser(Guid usersId, string tenantAdminId, IncludeProps include);
        Task<UserDetails> GetUsers(int pageNumber, int pageSize, IncludeProps include, Guid tenantsId, Guid rolesId, Guid assetsId, OrderByProps orderBy, OrderProps order);
        Task<int> CreateUser(UserMapping newUser);
        Task DeleteUser(Guid userId, string tenantAdminId);
        /// <summary>
        /// Handles one asset per call with a single rlsRole string, where
        /// IUserService.AssignRoleTenant takes a list.
        /// </summary>
        Task<int> AssignRoleTenant(Guid userId, Guid roleId, Guid tenantId, Guid assetId, string rlsRole, Guid? DynamicDatasetId);
        Task<AssetResponseModel> UpdateDynamicDatasetIdForAsset(Guid assetId, Guid dynamicDatasetId, Guid userId);
        Task DeleteDynamicDatasetIdForAsset(Guid assetId, Guid userId);
        Task DepriveRoleTenant(Guid userId, Guid tenantId, List<AssetView> assetsWithRoles);
        Task RefreshAssets(DataTable assets, Guid tenantId);
        Task<Dictionary<Guid, Guid>> GetAssetFromUserRoleMapping(Guid userId, Guid tenantId);
        Task<List<UserTenantRoleDetail>> GetUserDetails(Guid userId);
    }
}
