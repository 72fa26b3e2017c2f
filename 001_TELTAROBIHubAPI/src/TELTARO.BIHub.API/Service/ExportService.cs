using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using System;
using System.IO;
using Export = Microsoft.PowerBI.Api.Models.Export;
using System.Threading.Tasks;
using TELTARO.BIHub.API.Controllers;

namespace TELTARO.BIHub.API.Service
{
    /// <summary>
    /// Pass-through to IExportRepository. Each method wraps the caller's id in UserDetails before
    /// delegating and returns the repository's result unchanged.
    /// </summary>
    public class ExportService : IExportService
    {
        private readonly IExportRepository _exportRepository;

        public ExportService(IExportRepository exportRepository)
        {
            _exportRepository = exportRepository;
        }

        /// <summary>
        /// This is a service method to export file.
        /// </summary>
        /// <param name="userId">The ID of the User.</param>
        /// <param name="username">The username</param>

        public async Task<Export> GetExportID(Guid userId, ExportReportConfiguration request, string username)
        {
            // username goes to the repository separately from UserDetails, so both must be
            // supplied.
            var user = new UserDetails(userId);

            var response = await _exportRepository.GetExportID(user, request, username);
            return response;

        }

        /// <summary>
        /// This is a service method to export status
        /// </summary>
        /// <param name="userId">The ID of the User.</param>
        /// <param name="request">Export status request parameters</param>
        /// <returns>ExportStatus</returns>
        public async Task<ExportStatus> GetExportStatus(Guid userId, ExportStatusRequestParams request)
        {
            var user = new UserDetails(userId);
            var exportStatus = await _exportRepository.GetStatus(user, request);
            return exportStatus;
        }

        /// <summary>
        /// This is a service method to export file.
        /// </summary>
        /// <param name="userId">The ID of the User.</param>

        public async Task<MemoryStream> GetExportedReport(Guid userId, ExportStatusRequestParams request)

        {
            var user = new UserDetails(userId);
            // The stream is returned as received from the repository.
            var response = await _exportRepository.GetExportedReport(user, request);
            return response;

        }
    }
}
