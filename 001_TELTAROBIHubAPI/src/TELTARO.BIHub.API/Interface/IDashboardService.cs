/*
 * Service contract for listing, fetching and deleting dashboards. It takes a plain user ID where
 * the repository's delete takes IUserDetails.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IDashboardService
    {
        Task<List<ReportsFromDb>> FetchDashboardsFromDb(Guid tenantId, Guid userId);
        Task<ReportsFromDb> FetchDashboardFromDb(Guid userId, Guid dashboardId);
        Task DeleteDashboard(Guid userId, Guid dashboardId, Guid tenantId);
    }
}
