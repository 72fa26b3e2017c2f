/*
 * Result of onboarding a tenant: the tenant, a success count and the admin entries left
 * unonboarded.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class TenantOnboardModel
    {
        public TenantModel OnboardedTenant { get; set; }
        public int SuccessUserCount { get; set; }
        public List<TenantAdminModel> UnOnboardedUser { get; set; }
        public OnboardUser OnboardUser { get; set; }
    }
}
