/*
 * Holds a tenant's record of one asset: tenant and asset identifiers, type and name, embed and web
 * URLs, and optional dataset, report type and report page details.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class AssetModel
    {
        public string? TenantAssetId { get; set; }
        public Guid TenantId { get; set; }
        public Guid AssetId { get; set; }
        public string AssetType { get; set; }
        /// <summary>
        /// This flag and IsEffectiveIdentityRequired are separate nullable values; null means the
        /// value was left unset.
        /// </summary>
        public bool? IsEffectiveIdentityRolesRequired { get; set; }
        public string AssetName { get; set; }
        public string EmbedUrl { get; set; }
        public string WebUrl { get; set; }
        public string? DatasetId { get; set; }
        public string? ReportType { get; set; }
        public string? ReportPages { get; set; }
        public bool? IsEffectiveIdentityRequired { get; set; }
        public string RolesSupported { get; set; }

    }
}
