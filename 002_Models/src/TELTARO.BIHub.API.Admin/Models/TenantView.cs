/*
 * A tenant as listed for a user, with an ownership flag and a tenant-level role name.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class TenantView
    {
        public Guid? TenantId { get; set; }
        public string TenantName { get; set; }
        public bool IsOwner { get; set; }
        public string TenantLevelRole { get; set; }
    }
}
