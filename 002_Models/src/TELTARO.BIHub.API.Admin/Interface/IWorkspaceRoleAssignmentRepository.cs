/*
 * Manages workspace users, with the caller passing the PowerBIClient and, for create and update,
 * the TenantModel. The service variants take a tenant id instead.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IWorkspaceRoleAssignmentRepository
    {
        Task CreateWorkspacePbiUser(WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel, PowerBIClient pbiClient, TenantModel tenantModel);
        Task DeleteWorkspacePbiUser(Guid workspaceId, string userEmail, PowerBIClient pbiClient);
        Task<GroupUsers> GetWorkspacePbiUser(PowerBIClient pbiClient, Guid workspaceId);
        Task UpdateWorkspacePbiUser(WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel, PowerBIClient pbiClient, TenantModel tenantModel);
    }
}
