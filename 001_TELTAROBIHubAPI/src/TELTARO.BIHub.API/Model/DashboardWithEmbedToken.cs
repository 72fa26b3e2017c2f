/*
 * Two data carriers: one dashboard's identity, URLs and optional embed token, and a grouping of
 * report, dataset and dashboard lists. The dataset list reuses the ReportsFromDb type.
 */
using Microsoft.PowerBI.Api.Models;

namespace TELTARO.BIHub.API.Model
{
    public class DashboardWithEmbedToken
    {
        public Guid Id { get; set; }

        public string? DisplayName { get; set; }

        public string? WebUrl { get; set; }

        public string? EmbedUrl { get; set; }
        public EmbedToken? EmbedToken { get; set; }
    }
    public class AssetWithDashboardEmbedToken
    {
        public List<ReportsFromDb>? Reports { get; set; }
        public List<ReportsFromDb>? Datasets { get; set; }
        public List<DashboardWithEmbedToken>? Dashboards { get; set; }
    }
}
