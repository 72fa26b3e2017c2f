/*
 * Per-user contract: the user's assets in a tenant, one asset with or without its role, the tenant
 * with its service principal profile, and the user's ID.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IUserDetails
    {
        Task<List<AssetInfo>> AssetList(Guid tenantId);
        Task<ReportsFromDb> Asset(Guid assetId);
        Task<AssetInfo> AssetWithRole(Guid assetId);
        Task<TenantModel> GetTenantAndServicePrincipalProfile(Guid tenantId);
        Guid GetUserId();
    }
}
