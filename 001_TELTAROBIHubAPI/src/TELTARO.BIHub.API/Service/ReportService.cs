/*
 * Report operations are relayed to IReportRepository. List and single lookups pass the raw user
 * ID, while clone, save and delete first wrap it in a UserDetails object for the repository.
 */
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.PowerBI.Api.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Service
{
    public class ReportService : IReportService
    {

        private readonly IReportRepository _reportRepository;


        public ReportService(IReportRepository reportRepository)
        {
            _reportRepository = reportRepository;
        }

        /// <summary>
        /// The type string is passed through unchanged to the repository, and no check is made on
        /// it here.
        /// </summary>
        public async Task<List<ReportsFromDb>> GetReportsFromDb(Guid tenantId, Guid userId, string type)
        {
            var reportsFromDatabase = await _reportRepository.GetReportsFromDb(tenantId, userId, type);
            return reportsFromDatabase;
        }
        public async Task<Report> CloneReport(Guid userId, Guid reportId, Guid tenantId, CloneReportRequest request)
        {
            // UserDetails is built from the ID alone, and this service looks up no other user
            // information.
            var user = new UserDetails(userId);
            var clone = await _reportRepository.CloneReport(user, reportId, tenantId, request);
            return clone;
        }
        /// <summary>
        /// The parameter order here is tenant then user, while DeleteReport and CloneReport take
        /// userId first, so callers must match each signature exactly.
        /// </summary>
        public async Task<ReportsFromDb> SaveReport(Guid tenantId,Guid userId, Guid reportId)
        {
            var user = new UserDetails(userId);
            var report = await _reportRepository.SaveReport(tenantId, user, reportId);
            return report;
        }

        public async Task DeleteReport(Guid userId, Guid reportId, Guid tenantId)
        {
            var userDetails = new UserDetails(userId);
            await _reportRepository.DeleteReport(userDetails, reportId, tenantId);
        }

        public async Task<ReportsFromDb> GetReportFromDb(Guid userId, Guid reportId)
        {
            var reportFromDatabase = await _reportRepository.GetReportFromDb(userId, reportId);
            return reportFromDatabase;
        }
    }
}
