/*
 * Preference models holding a user's default tenant and one theme choice per tenant, where ThemeId
 * may be null for a tenant.
 */
namespace TELTARO.BIHub.API.Model
{
    public class UserPreferenceView
    {
        public Guid UserId { get; set; }
        public List<ThemeTenantMap> Theme { get; set; }
        public Guid? DefaultTenant { get; set; }
    }

    public class UserPreferenceUpdateRequest
    {
        public Guid? DefaultTenant { get; set; }
        public List<ThemeTenantMap> Theme { get; set; }
    }

    public class ThemeTenantMap
    {
        public Guid TenantId { get; set; }
        public Guid? ThemeId { get; set; }
    }
}
