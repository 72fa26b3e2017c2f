/*
 * Declares only contracts, with no behaviour: asynchronous signatures for sending mail and queued
 * messages, building a subscription mail body, fetching credentials, running named stored
 * procedures from a parameter dictionary or a prepared SqlCommand, obtaining Power BI clients and
 * access tokens, reading a user's assets and tenant, and exporting reports. Read procedures return
 * a DataTable and write procedures an int, so callers get raw rows or a number back rather than
 * mapped models.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.EmailService.Models;

namespace TELTARO.BIHub.EmailService.Interface
{
    public interface ISendEmailService { Task SendEmail(SendEmailModel sendEmailData, MailBody mailBody); }

    public interface ISendEmailRepository { Task SendEmail(Queue<MessageModel> messages); }

    public interface ICreateReportSubscriptionMailBodyService { Task<MailBody> GetMailBody(Guid userId, string userName, ReportSubscription reportSubscription); }

    public interface IKeyvault { Task FetchCredentials(); }

    public interface IExecuteProcedure
    {
        Task<DataTable> ExecuteReadProcedure(Dictionary<string, object> parameters, string spName);
        Task<int> ExecuteWriteProcedure(Dictionary<string, object> parameter, string spName);
    }

    public interface ISQLConnector
    {
        Task<DataTable> ExecuteReadStoredProcedure(SqlCommand sqlCommand);
        Task<int> ExecuteWriteStoredProcedure(SqlCommand sqlCommand);
    }

    public interface ITokenManager
    {
        Task<PowerBIClient> GetPowerBIClient();
        Task<PowerBIClient> GetPowerBIClient(Guid servicePrincipalProfileId);
        Task<string> GetAccessToken();
    }

    public interface IUserDetails
    {
        Guid _userId { get; }
        Task<List<AssetInfo>?> AssetList();
        Task<ReportsFromDb?> Asset(Guid assetId);
        Task<AssetInfo?> AssetWithRole(Guid assetId);
        /// <summary>
        /// tenantId defaults to Guid.Empty, so callers may leave it out; what an empty id selects
        /// is up to the implementation.
        /// </summary>
        Task<TenantModel?> GetTenantAndServicePrincipalProfile(Guid tenantId = default);
    }

    public interface IExportRepository
    {
        Task<ExportStatus> GetStatus(IUserDetails userDetails, AssetInfo report, ExportStatusRequestParams request);
        Task<MemoryStream> GetExportedReport(IUserDetails userDetails, AssetInfo report, ExportStatusRequestParams request);
        Task<Export> GetExportID(IUserDetails userDetails, AssetInfo report, AssetInfo? dataset, ExportReportConfiguration request, string username);
        Task<int> LogExportHistory(ExportHistory exportHistory);
    }
}
