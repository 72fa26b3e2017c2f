/*
 * One tenant as seen by a user: the same fields as TenantView plus that tenant's asset details,
 * default theme and group details.
 */
using TELTARO.BIHub.API.Admin.Common;
using System.Runtime.CompilerServices;

namespace TELTARO.BIHub.API.Admin.Models
{
    public class UserTenantView
    {
        public Guid? TenantId { get; set; }
        public string TenantName { get; set; }
        public bool IsOwner { get; set; }
        public string TenantLevelRole { get; set; }
        public List<AssetDetailView> Assets { get; set; }
        public Guid? DefaultThemeId { get; set; }
        public List<UserGroupDetails> Groups { get; set; }
    }
}
