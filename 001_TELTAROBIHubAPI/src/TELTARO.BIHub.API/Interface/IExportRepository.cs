/*
 * Contract for the three steps of a report export: start it to get an Export with its ID, poll the
 * status, then fetch the finished file as a memory stream.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IExportRepository
    {
        Task<Export> GetExportID(IUserDetails userDetails, ExportReportConfiguration request, string username);
        Task<ExportStatus> GetStatus(IUserDetails userDetails, ExportStatusRequestParams request);
        Task<MemoryStream> GetExportedReport(IUserDetails userDetails, ExportStatusRequestParams request);
    }
}
