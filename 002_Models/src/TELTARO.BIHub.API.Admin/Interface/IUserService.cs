/*
 * User operations for callers; they add GetAssets for a tenant and take lists where the repository
 * takes single values, e.g. AssignRoleTenant with RlsAssetView items. RefreshAssets takes only a
 * tenant id, not a DataTable.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IUserService
    {
        Task<dynamic> GetUser(Guid userId, string tenantAdminId, IncludeProps include);
        Task<UserDetails> GetUsers(int pageNumber, int pageSize, IncludeProps include, Guid tenantId, Guid roleId, Guid assetId, OrderByProps orderBy, OrderProps order);
        Task<TenantAssetModel> GetAssets(Guid tenantId);
        Task RefreshAssets(Guid tenantId);
        Task CreateUser(UserMappingView newUser, List<TenantModel> tenants);
        Task<AssetResponseModel> UpdateDynamicDatasetIdForAsset(Guid AssetId, Guid DynamicDatasetId, Guid userId);
        Task DeleteDynamicDatasetIdForAsset(Guid assetId, Guid userId);
        Task DeleteUser(Guid userId, string tenantAdminId);
        Task AssignRoleTenant(Guid userId, Guid tenantId, List<RlsAssetView> assets);
        Task DepriveRoleTenant(Guid userId, Guid tenantId, List<AssetView> assetsWithRoles);
    }
}
