using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Service
{
    /// <summary>
    /// Dashboard class deals in various services regarding dashboard.
    /// </summary>
    public class DashboardService : IDashboardService
    {
        private readonly IDashboardRepository _dashboardRepository;

        /// <summary>
        /// Constructor for DashboardService.
        /// </summary>
        /// <param name="dashboardRepository">Dashboard repository object.</param>
        public DashboardService(IDashboardRepository dashboardRepository)
        {
            _dashboardRepository = dashboardRepository;
        }

        /// <summary>
        /// Method to fetch dashboard from the database.
        /// </summary>
        /// <param name="tenantId">Tenant ID.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>List of dashboards.</returns>
        public async Task<List<ReportsFromDb>> FetchDashboardsFromDb(Guid tenantId, Guid userId)
        {
            // Tenant and user are forwarded in that order, and the list is returned without
            // filtering. A null or empty result is not handled here.
            var dashboards = await _dashboardRepository.FetchDashboardsFromDb(tenantId, userId);
            return dashboards;
        }

        /// <summary>
        /// Method to fetch a particular dashboard from the database
        /// </summary>
        /// <param name="userId">The ID of the User</param>
        /// <param name="dashboardId">The ID of the dashboard</param>
        /// <returns>A dashboard</returns>
        public async Task<ReportsFromDb> FetchDashboardFromDb(Guid userId, Guid dashboardId)
        {
            // The lookup takes only the user and dashboard IDs, with no tenant. Any tenant scoping
            // rests with the repository, and a missing dashboard comes back as whatever the
            // repository returns.
            var dashboard = await _dashboardRepository.FetchDashboardFromDb(userId, dashboardId);
            return dashboard;
        }

        /// <summary>
        /// Method to delete a particular dashboard from AIHub and Database
        /// </summary>
        /// <param name="userId">The ID of the User</param>
        /// <param name="dashboardId">The ID of the dashboard</param>
        /// <param name="tenantId">The ID of the Tenant</param>
        /// <returns>void</returns>
        public async Task DeleteDashboard(Guid userId, Guid dashboardId, Guid tenantId)
        {
            // The repository expects a UserDetails rather than a raw Guid. Note its argument order
            // of user, dashboard, then tenant when changing this call.
            var userDetails = new UserDetails(userId);
            await _dashboardRepository.DeleteDashboard(userDetails, dashboardId, tenantId);
        }
    }
}
