/*
 * Declares asset queries and changes for a tenant. These include Power BI assets and report pages
 * read through a service principal profile, dataset roles, and the lookup of a tenant's profile
 * id. GetAssets is overloaded by a profile with a workspace, or by a tenant id alone.
 */
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.PowerBI.Api.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IAssetRepository
    {
        Task<Asset> GetAssets(Guid servicePrinicipalProfileId, Guid workspaceId);
        Task<List<AssetModel>> GetAssets(Guid tenantId);
        Task<List<Page>> GetPagesInReport(Guid servicePrinicipalProfileId, Guid workspaceId, Guid reportId);
        Task<string> GetDatasetRoles(string datasetName, TenantModel tenant);
        Task<TenantAssetModel> GetAssetsModel(TenantModel tenant);
        Task<int> DeleteAssetTenant(Guid tenantId);
        Task<Guid> GetServicePrinicipalProfileIdByTenant(Guid tenantId);
    }
}
