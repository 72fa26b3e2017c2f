/*
 * Wraps the Power BI REST client so that report, dataset and dashboard lookups, deletes,
 * embed-token generation, report export and cloning go through the IPowerBIClientWrapper
 * interface. The class holds no state: callers first build a PowerBIClient with one of the
 * GetPowerBIClient overloads and then pass that client into every other method. Each operation
 * method forwards its arguments unchanged to the matching call on the client's Reports, Datasets,
 * Dashboards or EmbedToken group and awaits it. Failures from the service reach the caller as
 * thrown exceptions.
 */
using TELTARO.BIHub.API.Interface;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;
using System.Diagnostics.CodeAnalysis;

namespace TELTARO.BIHub.API.Common
{
    [ExcludeFromCodeCoverage]
    public class PowerBIClientWrapper : IPowerBIClientWrapper
    {
        /// <summary>
        /// Returns the report collection for the given workspace, with the workspace id sent as the
        /// group id.
        /// </summary>
        public async Task<Reports> GetReportsInGroupAsync(PowerBIClient powerBIClient,Guid workspaceId)
        {
            return await powerBIClient.Reports.GetReportsInGroupAsync(workspaceId);
        }
        
        public async Task<Report> GetReportInGroupAsync(PowerBIClient powerBIClient, Guid groupId , Guid reportId)
        {
            return await powerBIClient.Reports.GetReportInGroupAsync(groupId, reportId);
        }

        /// <summary>
        /// Uses the same arguments as GetReportInGroupAsync but goes through the client's
        /// GetReportAsync call instead.
        /// </summary>
        public async Task<Report> GetReportAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId)
        {
            return await powerBIClient.Reports.GetReportAsync(groupId, reportId);
        }
        public async Task<Datasets> GetDatasetsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            return await powerBIClient.Datasets.GetDatasetsInGroupAsync(workspaceId);
        }

        public async Task<Dashboards> GetDashboardsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            return await powerBIClient.Dashboards.GetDashboardsInGroupAsync(workspaceId);
        }

        public async Task DeleteDashboardInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid dashboardId)
        {
            await powerBIClient.Dashboards.DeleteDashboardInGroupAsync(groupId, dashboardId);
        }
        /// <summary>
        /// Unlike the other delete methods, this one takes the dataset id as a string and not as a
        /// Guid.
        /// </summary>
        public async Task DeleteDatasetInGroupAsync(PowerBIClient powerBIClient, Guid groupId, string datasetId)
        {
            await powerBIClient.Datasets.DeleteDatasetInGroupAsync(groupId, datasetId);
        }


        public async Task DeleteReportInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId)
        {
            await powerBIClient.Reports.DeleteReportInGroupAsync(groupId, reportId);
        }

        /// <summary>
        /// Takes no workspace or item ids, because the V2 request lists its targets inside the
        /// request object.
        /// </summary>
        public async Task<EmbedToken> GenerateTokenAsync(PowerBIClient powerBIClient, GenerateTokenRequestV2 generateTokenRequestV2)
        {
            return await powerBIClient.EmbedToken.GenerateTokenAsync(generateTokenRequestV2);
        }

        public async Task<EmbedToken> GenerateReportTokenInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId, GenerateTokenRequest generateTokenRequest)
        {
            return  await powerBIClient.Reports.GenerateTokenInGroupAsync(groupId, reportId, generateTokenRequest);
        }

        public async Task<EmbedToken> GenerateDashboardTokenInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid dashboardId, GenerateTokenRequest generateTokenRequest)
        {
            return await powerBIClient.Dashboards.GenerateTokenInGroupAsync(groupId, dashboardId, generateTokenRequest);
        }

        /// <summary>
        /// Used after ExportToFileInGroupAsync: the exportId comes from the Export it returned, and
        /// callers poll this method until the export has finished.
        /// </summary>
        public async Task<Export> GetExportToFileStatusInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId, string exportId)
        {
            return await powerBIClient.Reports.GetExportToFileStatusInGroupAsync(workspaceId, reportId, exportId);
        }

        /// <summary>
        /// Fetches the finished export's content. The returned stream belongs to the caller, who
        /// must read and dispose it.
        /// </summary>
        public async Task <Stream> GetFileOfExportToFileInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId, string exportId)
        {
            return await powerBIClient.Reports.GetFileOfExportToFileInGroupAsync(workspaceId, reportId, exportId);
        }

        /// <summary>
        /// Starts an export and returns at once; the returned Export carries the id that the status
        /// and file methods need.
        /// </summary>
        public async Task<Export> ExportToFileInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId, ExportReportRequest exportReportRequest)
        {
            return await powerBIClient.Reports.ExportToFileInGroupAsync(workspaceId, reportId, exportReportRequest);
        }

        public async Task<Pages> GetPagesInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId)
        {
            return await powerBIClient.Reports.GetPagesInGroupAsync(groupId, reportId);
        }

        public async Task<Report> CloneReportInGroupAsync(PowerBIClient powerBIClient, Guid groupId, Guid reportId, CloneReportRequest requestParameters)
        {
           return await powerBIClient.Reports.CloneReportInGroupAsync(groupId, reportId, requestParameters);
        }

        

        /// <summary>
        /// Creates a new client on every call, so nothing is shared between callers.
        /// </summary>
        public PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials) 
        {
            return new PowerBIClient(baseUri, credentials);
        }

        /// <summary>
        /// Same as the two-argument overload, except that the client's calls are scoped to the
        /// given service principal profile id.
        /// </summary>
        public PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials, Guid profileObjectId)
        {
            return new PowerBIClient(baseUri, credentials, profileObjectId);
        }

    }
}
