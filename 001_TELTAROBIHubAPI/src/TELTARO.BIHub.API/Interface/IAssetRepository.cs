/*
 * Contract for loading a user's reports, dashboards and datasets in one tenant.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IAssetRepository
    {
        Task<Asset> GetAssetsFromDb(Guid tenantId, Guid userId);
    }
}
