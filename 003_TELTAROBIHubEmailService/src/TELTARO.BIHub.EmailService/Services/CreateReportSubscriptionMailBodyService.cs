/*
 * Turns a report subscription into a PDF export ready for mailing. GetMailBody looks up the report
 * under the subscription creator's identity, starts an export through ExportRepository, and polls
 * its status until it succeeds or fails. It then returns the exported stream together with the
 * report and page names. Each instance owns its own ExportRepository built from the shared
 * Keyvault.
 */
using TELTARO.BIHub.EmailService.Interface;
using TELTARO.BIHub.EmailService.Models;
using TELTARO.BIHub.EmailService.Repository;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.PowerBI.Api.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using static TELTARO.BIHub.EmailService.Constants.MessageConstants;

namespace TELTARO.BIHub.EmailService.Services
{
    public class CreateReportSubscriptionMailBodyService : ICreateReportSubscriptionMailBodyService
    {
        private ExportRepository _exportRepository;
        private Keyvault _keyvault;
        private readonly ILogger _logger;
        public CreateReportSubscriptionMailBodyService(ILogger logger, IConfiguration configuration, Keyvault keyvault)
        {
            _keyvault = keyvault;
            _logger = logger;
            _exportRepository = new ExportRepository(logger, configuration, _keyvault);
        }

        public async Task<MailBody> GetMailBody(Guid userId, string userName, ReportSubscription reportSubscription)
        {
            UserDetails user = new UserDetails(userId, _keyvault);
            // The report is resolved through the creator's user ID. If it is a report with a
            // linked dataset, that dataset is fetched too; otherwise an empty AssetInfo is passed
            // on to the export.
            var report = await user.AssetWithRole(reportSubscription.ReportId);

            AssetInfo dataset = new AssetInfo();
            if (report != null)
            {
                if (report.AssetType == AssetType.Report.ToString())
                {
                    if (report.DatasetId.HasValue)
                    {
                        dataset = await user.AssetWithRole(report.DatasetId.Value);
                    }
                }
            }

            // The export is always PDF, and a null report makes IsPaginated false.
            ExportReportConfiguration exportReportConfiguration = new ExportReportConfiguration
            {
                ReportId = reportSubscription.ReportId,
                BookmarkState = reportSubscription.BookmarkState,
                PageName = reportSubscription.ReportPageName,
                ExportType = "pdf",
                IsPaginated = report?.ReportType == PAGINATED_REPORT
            };

            var exportStartResult = await _exportRepository.GetExportID(user, report, dataset, exportReportConfiguration, userName);

            ExportStatusRequestParams statusRequestParams = new ExportStatusRequestParams();
            statusRequestParams.ReportId = exportStartResult.ReportId.Value;
            statusRequestParams.ExportId = exportStartResult.Id;

            var exportStatusResult = await _exportRepository.GetStatus(user, report, statusRequestParams);

            // The first status check may already be final. If not, the loop polls again at once
            // and then waits three seconds between later checks, ending only when the status is
            // Succeeded or Failed.
            bool exportFinished = exportStatusResult.Status == ExportState.Succeeded.ToString() || exportStatusResult.Status == ExportState.Failed.ToString();

            while (!exportFinished)
            {
                exportStatusResult = await _exportRepository.GetStatus(user, report, statusRequestParams);
                exportFinished = exportStatusResult.Status == ExportState.Succeeded.ToString() || exportStatusResult.Status == ExportState.Failed.ToString();
                if (exportStatusResult.Status != ExportState.Succeeded.ToString() && exportStatusResult.Status != ExportState.Failed.ToString())
                {
                    await Task.Delay(TimeSpan.FromSeconds(3));
                }
            }

            _logger.Log(LogLevel.Information, "Export process started for report triggered by sending email.", exportReportConfiguration.ReportId, userId);

            // A failed export throws a plain Exception rather than HttpRequestException, so the
            // callers' HTTP catch blocks don't handle it.
            if (exportStatusResult.Status == ExportState.Failed.ToString())
            {
                throw new Exception(MAIL_SEND_FAILED);
            }

            MemoryStream exportedReport = await _exportRepository.GetExportedReport(user, report, statusRequestParams);

            // When the report lookup returned null, the file name is built from "Report".
            return new MailBody() { ReportName = (report == null) ? "Report" : report.AssetName, PageName = reportSubscription.ReportPageName, ExportStream = exportedReport };
        }
    }
}
