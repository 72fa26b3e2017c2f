/*
 * Service contract for listing, cloning, saving and deleting reports, taking a user ID where the
 * repository takes IUserDetails. Clone returns the new Power BI Report.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IReportService
    {
        Task<List<ReportsFromDb>> GetReportsFromDb(Guid tenantId, Guid userId, string type);
        Task<Report> CloneReport(Guid userId, Guid reportId, Guid tenantId, CloneReportRequest request);
        Task<ReportsFromDb> SaveReport(Guid tenantId, Guid userId, Guid reportId);
        Task DeleteReport(Guid userId, Guid reportId, Guid tenantId);
        Task<ReportsFromDb> GetReportFromDb(Guid userId, Guid reportId);
    }
}
