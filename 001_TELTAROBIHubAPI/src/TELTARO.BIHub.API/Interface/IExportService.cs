/*
 * Service contract for the same start, poll and download export steps, taking a user ID in place
 * of IUserDetails.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IExportService
    {
        Task<Export> GetExportID(Guid userId, ExportReportConfiguration request, string username);
        Task<ExportStatus> GetExportStatus(Guid userId, ExportStatusRequestParams request);
        Task<MemoryStream> GetExportedReport(Guid userId, ExportStatusRequestParams request);
    }
}
