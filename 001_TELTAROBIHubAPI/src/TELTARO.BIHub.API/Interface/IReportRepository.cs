/*
 * Data-access contract for reports. It lists reports by type, reads one, clones or deletes one,
 * and saves a report for a tenant, returning its stored record.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IReportRepository
    {
        Task<List<ReportsFromDb>> GetReportsFromDb(Guid tenantId, Guid userId, string type);
        Task<Report> CloneReport(IUserDetails user, Guid reportId, Guid tenantId, CloneReportRequest request);
        Task<ReportsFromDb> SaveReport(Guid tenantId, IUserDetails user, Guid reportId);
        Task DeleteReport(IUserDetails user, Guid reportId, Guid tenantId);
        Task<ReportsFromDb> GetReportFromDb(Guid userId, Guid reportId);
    }
}
