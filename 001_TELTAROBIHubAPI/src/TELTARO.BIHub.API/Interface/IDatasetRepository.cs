/*
 * Data-access contract for a user's datasets. Dataset IDs are strings here, unlike the Guid
 * dashboard IDs.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IDatasetRepository
    {
        Task<List<ReportsFromDb>> GetDatasetsFromDb(Guid tenantId, Guid userId);
        Task<ReportsFromDb> GetDatasetFromDb(Guid userId, string datasetId);
        Task DeleteDataset(IUserDetails user, string datasetId, Guid tenantId);
    }
}
