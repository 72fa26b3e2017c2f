/*
 * Contract for generating Power BI embed tokens for one report, dashboard or dataset, or for all
 * of a user's assets in one call. The dashboard call alone takes no username.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IEmbedConfigRepository
    {
        Task<EmbedTokenResponse> GetReportEmbedToken(Guid tenantId, IUserDetails user, EmbedConfigReportRequestBody requestBody, string username);
        Task<EmbedToken> GetDashboardEmbedToken(Guid tenantId, IUserDetails user, Guid dashboardId);
        Task<EmbedToken> GetDatasetEmbedToken(Guid tenantId, IUserDetails user, Guid datasetId, string username);
        Task<List<AssetWithEmbedTokenV2>> GetAssetWithEmbedTokenV2(Guid tenantId, IUserDetails user, string username);
    }
}
