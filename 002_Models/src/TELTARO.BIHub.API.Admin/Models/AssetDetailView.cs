/*
 * Describes one asset as shown to a user: its identity and type, the assigned role with nullable
 * permission flags, and its list of RlsRole names.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class AssetDetailView
    {
        public Guid? AssetId { get; set; }
        public string AssetName { get; set; }
        public string AssetType { get; set; }
        public List<string> RlsRole { get; set; }
        public Guid? RoleId { get; set; }
        public string RoleName { get; set; }
        public bool? CanCreate { get; set; }
        public bool? CanEdit { get; set; }
        public bool? CanExport { get; set; }
        public bool? CanView { get; set; }
    }
}
