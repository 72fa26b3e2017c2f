/*
 * Data-access contract for a user's dashboards, returned as ReportsFromDb rows. Deletion takes the
 * caller's IUserDetails rather than a bare user ID.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IDashboardRepository
    {
        Task<List<ReportsFromDb>> FetchDashboardsFromDb(Guid tenantId, Guid userId);
        Task<ReportsFromDb> FetchDashboardFromDb(Guid userId, Guid dashboardId);
        Task DeleteDashboard(IUserDetails user, Guid dashboardId, Guid tenantId);
    }
}
