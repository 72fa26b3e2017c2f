/*
 * UserMapping holds one user, role, tenant and asset with a single RlsRole string, while
 * UserMappingView groups a user's assets, each carrying a list of RlsRole names.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class UserMapping
    {
        public Guid UserId { get; set; }
        public Guid RoleId { get; set; }
        public Guid TenantId { get; set; }
        public Guid AssetId { get; set; }
        public string RlsRole { get; set; }

        public Guid? DynamicDatasetId { get; set; }
    }

    public class UserMappingView
    {
        public Guid UserId { get; set; }
        public Guid? TenantId { get; set; }
        public List<RlsAssetView> Asset { get; set; }
    }
}
