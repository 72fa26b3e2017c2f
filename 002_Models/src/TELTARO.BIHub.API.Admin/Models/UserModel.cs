/*
 * Defines user shapes at several levels of detail: a bare identifier, a user with per-tenant asset
 * detail and preferences, a user with a plain tenant list, a total count with an untyped list, and
 * a flat row joining user, tenant, capacity and role name.
 */
using TELTARO.BIHub.API.Admin.Common;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace TELTARO.BIHub.API.Admin.Models
{
    /// <summary>
    /// Represents a model for user information.
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// Gets or sets the unique identifier for the user.
        /// </summary>
        public Guid? UserId { get; set; }
    }

    public class UserDetailView
    {
        public Guid? UserId { get; set; }
        public List<UserTenantView> Tenants { get; set; }
        public UserPreference Preferences { get; set; }
    }

    public class UserView
    {
        public Guid? UserId { get; set; }
        public List<TenantView> Tenants { get; set; }
    }

    public class UserDetails
    {
        public int TotalCount { get; set; }
        /// <summary>
        /// TotalCount is set separately, so it need not equal the number of items in this list.
        /// </summary>
        public List<object> UserList { get; set; }
    }

    public class UserTenantRoleDetail
    {
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
        public Guid ServicePrincipalProfileId { get; set; }
        public Guid? CapacityId { get; set; }
        public string TenantName { get; set; }
        public string RoleName { get; set; }
    }
}
