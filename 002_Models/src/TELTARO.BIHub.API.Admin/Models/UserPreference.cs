/*
 * A user's optional default tenant and a Theme map from Guid keys to optional Guids, plus a group
 * summary.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class UserPreference
    {
        public Guid? DefaultTenant { get; set; }
        public Dictionary<Guid, Guid?> Theme { get; set; }
    }

    public class UserGroupDetails
    {
        public Guid GroupId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
}
