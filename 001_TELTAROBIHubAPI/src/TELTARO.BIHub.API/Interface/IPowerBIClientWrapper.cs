/*
 * Puts each Power BI REST call used by the API behind an interface, so another implementation can
 * replace the calls. A client comes from one of the two GetPowerBIClient overloads and is then
 * passed into each of the other methods, so a caller controls which credentials and profile every
 * request uses.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;

namespace TELTARO.BIHub.API.Interface
{
    public interface IPowerBIClientWrapper
    {
        Task<Reports> GetReportsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task<Report> GetReportInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId);
        Task<Report> GetReportAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId);
        Task<Datasets> GetDatasetsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task<Dashboards> GetDashboardsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task DeleteDashboardInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid dashboardId);
        /// <summary>
        /// Dataset IDs are strings here, matching the dataset repository, while reports and
        /// dashboards use Guids.
        /// </summary>
        Task DeleteDatasetInGroupAsync(PowerBIClient powerBIClient, Guid groupId, string datasetId);
        Task DeleteReportInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId);
        /// <summary>
        /// The V2 request lists its target reports, datasets and workspaces in the request body,
        /// whereas the two InGroup token calls name one group and one report or dashboard.
        /// </summary>
        Task<EmbedToken> GenerateTokenAsync(PowerBIClient powerBIClient, GenerateTokenRequestV2 generateTokenRequestV2);
        Task<EmbedToken> GenerateReportTokenInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId, GenerateTokenRequest generateTokenRequest);
        Task<EmbedToken> GenerateDashboardTokenInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid dashboardId, GenerateTokenRequest generateTokenRequest);
        /// <summary>
        /// An export takes three calls: ExportToFileInGroupAsync starts it and returns an Export
        /// with an ID, this method polls that ID, and GetFileOfExportToFileInGroupAsync downloads
        /// the finished file.
        /// </summary>
        Task<Export> GetExportToFileStatusInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId, string exportId);
        Task<Stream> GetFileOfExportToFileInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId, string exportId);
        Task<Export> ExportToFileInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId, ExportReportRequest exportReportRequest);
        Task<Pages> GetPagesInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId);
        Task<Report> CloneReportInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId, CloneReportRequest requestParameters);
        PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials);
        /// <summary>
        /// This overload makes its calls as the given service principal profile.
        /// </summary>
        PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials, Guid profileObjectId);
    }
}
