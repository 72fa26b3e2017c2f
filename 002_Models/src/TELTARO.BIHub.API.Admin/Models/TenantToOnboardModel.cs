/*
 * Holds a tenant to onboard with its user count, the result of a tenant name availability check
 * with its reason, and a user total split into new and existing users.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class TenantToOnboardModel
    {
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid? CapacityId { get; set; }
        public int UserCount { get; set; }
    }

    public class NameAvailability
    {
        public string TenantName { get; set; }
        public bool NameAvailable { get; set; }
        public AvailabilityReasonType Reason { get; set; }
    }
    public class UserToOnboardDetails
    {
        public int TotalUsers { get; set; }
        /// <summary>
        /// NewUsers and ExistingUsers are set separately, so nothing here forces their sum to equal
        /// TotalUsers.
        /// </summary>
        public int NewUsers { get; set; }
        public int ExistingUsers { get; set; }
    }
}
