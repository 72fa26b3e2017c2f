/*
 * Request and response models for embedding. A report request names one report, and
 * EmbedTokenResponse pairs the stored report with its token. AssetWithEmbedTokenV2 adds a tenant
 * ID and an optional token to a dashboard asset.
 */
using Microsoft.PowerBI.Api.Models;

namespace TELTARO.BIHub.API.Model
{
    public class EmbedConfigReportRequestBody
    {
        public Guid ReportId { get; set; }
    }

    public class EmbedTokenResponse
    {
        public ReportsFromDb Report { get; set; }
        public EmbedToken EmbedToken { get; set; }
    }

    public class DashboardEmbedConfiguration
    {
        public Guid DashboardId { get; set; }
    }

    public class DatasetEmbedConfiguration
    {
        public Guid DatasetId { get; set; }
    }

    public class AssetWithEmbedTokenV2 : AssetWithDashboardEmbedToken
    {
        public Guid TenantId { get; set; }
        /// <summary>
        /// This is nullable, so an asset can be returned without a token.
        /// </summary>
        public EmbedToken? EmbedToken { get; set; }
    }
}
