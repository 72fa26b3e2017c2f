/*
 * Row shape for a report asset with its URLs, dataset links and view, create, edit and export
 * flags. Pages are held as ExpandoObject entries, whose members are set at runtime.
 */
using System.Dynamic;

namespace TELTARO.BIHub.EmailService.Models
{
      
    public class ReportsFromDb
    {
        public Guid TenantId { get; set; }
        public Guid AssetId { get; set; }
        public string AssetType { get; set; }
        public string AssetName { get; set; }
        public string EmbedUrl { get; set; }
        public string? WebUrl { get; set; }
        public string DatasetId { get; set; }
        public string ReportType { get; set; }
        public List<ExpandoObject> ReportPages { get; set; }
        /// <summary>
        /// Both identity-required settings are strings here, unlike the bool flags in AssetInfo.
        /// </summary>
        public string IsEffectiveIdentityRolesRequired { get; set; }
        public string IsEffectiveIdentityRequired { get; set; }
        public string BindedDatasetId { get; set; }
        public bool CanView { get; set; }
        public bool CanCreate { get; set; }
        public bool CanEdit { get; set; }
        public bool CanExport { get; set; }
    }
}
