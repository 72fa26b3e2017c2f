/*
 * Covers Power BI workspaces: create and delete under a service principal profile, list all, and
 * look up one or the missing ones, both nullable.
 */
using Microsoft.PowerBI.Api.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IWorkspaceService
    {
        Task<Guid> CreateWorkspace(string workspaceName, Guid servicePrincipalProfileId);
        Task DeleteWorkspace(Guid workspaceId, Guid servicePrincipalProfileId);
        Task<Groups> GetAllWorkspaces();
        Task<Group?> GetWorkspace(Guid servicePrincipleProfileId);
        Task<Groups?> GetWorkspaceForMissingDataInDB(Guid servicePrincipleProfileId);
    }
}
