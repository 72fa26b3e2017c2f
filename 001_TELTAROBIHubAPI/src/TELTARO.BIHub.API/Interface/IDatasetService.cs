/*
 * Service contract matching the dataset repository, with a user ID in place of IUserDetails.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IDatasetService
    {
        Task<List<ReportsFromDb>> GetDatasetsFromDb(Guid tenantId, Guid userId);
        Task<ReportsFromDb> GetDatasetFromDb(Guid userId, string datasetId);
        Task DeleteDataset(Guid userId, string datasetId, Guid tenantId);
    }
}
