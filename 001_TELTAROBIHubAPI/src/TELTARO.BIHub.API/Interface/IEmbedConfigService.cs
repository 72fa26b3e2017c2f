/*
 * Service contract for embed tokens that takes a user ID in place of IUserDetails. The report call
 * returns the stored report record together with its token.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IEmbedConfigService
    {
        Task<EmbedTokenResponse> GetReportEmbedToken(Guid tenantId, Guid userId, EmbedConfigReportRequestBody requestBody, string username);
        Task<EmbedToken> GetDashboardEmbedToken(Guid tenantId, Guid userId, Guid dashboardId);
        Task<EmbedToken> GetDatasetEmbedToken(Guid tenantId, Guid userId, Guid datasetId, string username);
        Task<List<AssetWithEmbedTokenV2>> GetAssetsWithEmbedTokenV2(Guid tenantId, Guid userId, string username);
    }
}
