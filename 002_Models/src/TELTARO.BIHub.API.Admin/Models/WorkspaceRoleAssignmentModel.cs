using Microsoft.PowerBI.Api.Models;
using System.Text.Json.Serialization;

namespace TELTARO.BIHub.API.Admin.Models
{
    /// <summary>
    /// Model for assigning roles to users in a workspace.
    /// </summary>
    public class WorkspaceRoleAssignmentModel
    {
        /// <summary>
        /// Gets or sets the user identifier (username).
        /// </summary>
        public string UserIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the group user role to be assigned.
        /// </summary>
        public GroupUserAccessRightEnum GroupUserAccessRight { get; set; }

        /// <summary>
        /// Gets or sets the principal type (User or App).
        /// </summary>
        public PrincipalTypeEnum PrincipalType { get; set; }
    }
}
