using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EmbedToken = Microsoft.PowerBI.Api.Models.EmbedToken;

namespace TELTARO.BIHub.API.Service
{
    /// <summary>
    /// EmbeddConfigService simplifies access to underlying power bi resources.
    /// </summary>
    public class EmbedConfigService : IEmbedConfigService
    {
        private readonly IEmbedConfigRepository _embedConfig;

        /// <summary>
        /// Constructor for EmbedConfigService.
        /// </summary>
        /// <param name="embedConfig">IEmbedConfigRepository object.</param>
        public EmbedConfigService(IEmbedConfigRepository embedConfig)
        {
            _embedConfig = embedConfig;
        }

        /// <summary>
        /// Method to get embedd token for report.
        /// </summary>
        /// <param name="tenantId">Id of the tenant.</param>
        /// <param name="userId">Id of the user.</param>
        /// <param name="requestBody">Embed token request body.</param>
        /// <param name="username">The username</param>
        /// <returns>EmbedTokenResponse object.</returns>
        public async Task<EmbedTokenResponse> GetReportEmbedToken(Guid tenantId, Guid userId, EmbedConfigReportRequestBody requestBody, string username)
        {
            // The repository expects a UserDetails rather than a raw Guid. Each method therefore
            // builds a fresh one from the user ID before the call.
            var userData = new UserDetails(userId);
            // Passes the request body and username through unchanged. Whatever the repository
            // returns, including null, reaches the caller with no check here.
            var responseFromRepository = await _embedConfig.GetReportEmbedToken(tenantId, userData, requestBody, username);
            return responseFromRepository;
        }

        /// <summary>
        /// Method to get embedd token for dashboard.
        /// </summary>
        /// <param name="tenantId">Id of the tenant.</param>
        /// <param name="userId">Id of the user.</param>
        /// <param name="dashboardId">Id of the dashboard.</param>
        /// <returns>EmbedToken object.</returns>
        public async Task<EmbedToken> GetDashboardEmbedToken(Guid tenantId, Guid userId, Guid dashboardId)
        {
            var userData = new UserDetails(userId);
            // The dashboard token request takes no username, unlike the report and dataset token
            // requests.
            var responseFromRepository = await _embedConfig.GetDashboardEmbedToken(tenantId, userData, dashboardId);
            return responseFromRepository;
        }

        /// <summary>
        /// Method to get embedd token for dataset.
        /// </summary>
        /// <param name="tenantId">Id of the tenant.</param>
        /// <param name="userId">Id of the user.</param>
        /// <param name="datasetId">Id of the dataset.</param>
        /// <param name="username">The username</param>
        /// <returns>EmbedToken object.</returns>
        public async Task<EmbedToken> GetDatasetEmbedToken (Guid tenantId, Guid userId,  Guid datasetId, string username)
        {
            var userData = new UserDetails(userId);
            // The dataset ID is a Guid here, while DatasetService handles dataset IDs as strings.
            var responseFromRepository = await _embedConfig.GetDatasetEmbedToken(tenantId, userData, datasetId, username);
            return responseFromRepository;
        }

        /// <summary>
        /// Method to get all report with embedd configuration.
        /// </summary>
        /// <param name="tenantId">Id of the tenant.</param>
        /// <param name="userId">Id of the user.</param>
        /// <param name="username">The username</param>
        /// <returns>List of AssetWithEmbedToken object.</returns>
        public async Task<List<AssetWithEmbedTokenV2>> GetAssetsWithEmbedTokenV2(Guid tenantId, Guid userId, string username)
        {
            var userData = new UserDetails(userId);
            // The list is returned exactly as the repository produced it. A null or empty result
            // is not handled at this layer.
            var responseFromRepository = await _embedConfig.GetAssetWithEmbedTokenV2(tenantId, userData, username);
            return responseFromRepository;
        }


    }
}
