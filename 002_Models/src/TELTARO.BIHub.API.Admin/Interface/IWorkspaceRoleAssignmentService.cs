/*
 * Workspace user operations addressed by tenant id alone: add, list, update, and remove a user by
 * email.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IWorkspaceRoleAssignmentService
    {
        Task CreateWorkspacePbiUser(Guid tenantId, WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel);
        Task<GroupUsers> GetWorkspacePbiUser(Guid tenantId);
        Task UpdateWorkspacePbiUser(Guid tenantId, WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel);
        Task DeleteWorkspacePbiUser(Guid tenantId, string userEmail);
    }
}
