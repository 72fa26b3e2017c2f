/*
 * Data carrier for one asset of a tenant: its identity, type, create, edit and export flags,
 * row-level security roles, and the dataset and page details tied to it.
 */
using System.ComponentModel;

namespace TELTARO.BIHub.API.Model
{
    public class AssetInfo
    {
        public string AssetName { get; set; }
        public Guid AssetId { get; set; }
        public Guid TenantId { get; set; }
        public bool CanCreate { get; set; }
        public bool CanEdit { get; set; }
        public bool CanExport { get; set; }
        public string[] RlsRole { get; set; }
        public string AssetType { get; set; }
        public bool IsEffectiveIdentityRolesRequired { get; set; }
        public string ReportType { get; set; }
        public Guid? DatasetId { get; set; }
        /// <summary>
        /// The attribute only records null as default metadata for serializers and tools; the
        /// property is already null until something sets it.
        /// </summary>
        [DefaultValue(null)]
        public string BindedDatasetId { get; set; }
        public string ReportPages { get; set; }
        public bool IsEffectiveIdentityRequired { get; set; }
    }

}
