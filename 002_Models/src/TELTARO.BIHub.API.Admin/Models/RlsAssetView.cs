/*
 * Ties an asset to a role, optional RlsRole names and an optional dynamic dataset.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class RlsAssetView
    {
        public Guid AssetId { get; set; }
        public Guid RoleId { get; set; }
        public List<string>? RlsRole { get; set; }
        public Guid? DynamicDatasetId { get; set; }
    }
}
