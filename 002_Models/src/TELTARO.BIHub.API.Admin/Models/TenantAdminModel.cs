/*
 * Links a user to a tenant with a role: the model and view carry a role Guid, while the request
 * names the role as a string.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class TenantAdminModel
    {
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
        public Guid RoleId { get; set; }
    }

    public class TenantAdminRequest
    {
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
        public string Role { get; set; }
    }

    public class TenantAdminView
    {
        public Guid UserId { get; set; }
        public Guid RoleId { get; set; }
    }
}
