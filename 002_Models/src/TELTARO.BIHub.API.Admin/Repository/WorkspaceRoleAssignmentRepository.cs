/*
 * Manages users' access to Power BI workspaces by adding, updating, removing and listing group
 * users through an injected client wrapper. Each method hands the caller's PowerBIClient to the
 * wrapper, so creating and authenticating the client is left to the caller. Add and update build a
 * GroupUser from the assignment model, converting both enums to their names, and pass the tenant's
 * TenantId where delete and list pass a workspaceId. An HttpOperationException from the wrapper is
 * rethrown as an HttpRequestException carrying a message from ResponseHandler.GetErrorMessage and
 * the same HTTP status code; other exceptions pass through unchanged.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Repository
{
    /// <summary>
    /// Provides methods to manage user role assignments in Power BI workspaces.
    /// </summary>
    public class WorkspaceRoleAssignmentRepository : IWorkspaceRoleAssignmentRepository
    {
        /// <summary>
        /// Every Power BI call in this class goes through this wrapper rather than the client
        /// directly.
        /// </summary>
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public WorkspaceRoleAssignmentRepository(IPowerBIClientWrapper powerBIClientWrapper)
        {
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        /// <inheritdoc/>
        public async Task CreateWorkspacePbiUser(WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel, PowerBIClient pbiClient, TenantModel tenantModel)
        {
            try
            {
                // ToString sends each enum as its member name; for example, a
                // GroupUserAccessRightEnum value of Viewer becomes the string "Viewer".
                GroupUser groupUser = new GroupUser()
                {
                    GroupUserAccessRight = workspaceRoleAssignmentModel.GroupUserAccessRight.ToString(),
                    Identifier = workspaceRoleAssignmentModel.UserIdentifier,
                    PrincipalType = workspaceRoleAssignmentModel.PrincipalType.ToString()
                };
                // The tenant's TenantId goes in the position where the delete and list methods
                // pass a workspaceId.
                await _powerBIClientWrapper.AddGroupUserAsync(pbiClient, tenantModel.TenantId, groupUser);
            }
            catch (HttpOperationException ex)
            {
                // Callers can catch one exception type and read its StatusCode; null is passed as
                // the inner exception.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null,  ex.Response.StatusCode);
            }
        }

        /// <inheritdoc/>
        public async Task DeleteWorkspacePbiUser(Guid workspaceId, string userEmail, PowerBIClient pbiClient)
        {
            try
            {
                // userEmail is passed unchanged as the user to remove from the workspace.
                await _powerBIClientWrapper.DeleteUserInGroupAsync(pbiClient, workspaceId, userEmail);
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }

        /// <inheritdoc/>
        public async Task<GroupUsers> GetWorkspacePbiUser(PowerBIClient pbiClient, Guid workspaceId)
        {
            try
            {
                // The wrapper's result is returned unchanged.
                GroupUsers response = await _powerBIClientWrapper.GetGroupUsersAsync(pbiClient, workspaceId);
                return response;
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }

        /// <inheritdoc/>
        public async Task UpdateWorkspacePbiUser(WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel, PowerBIClient pbiClient, TenantModel tenantModel)
        {
            try
            {
                GroupUser groupUser = new GroupUser()
                {
                    GroupUserAccessRight = workspaceRoleAssignmentModel.GroupUserAccessRight.ToString(),
                    Identifier = workspaceRoleAssignmentModel.UserIdentifier,
                    PrincipalType = workspaceRoleAssignmentModel.PrincipalType.ToString()
                };
                // Uses the same GroupUser mapping and TenantId position as CreateWorkspacePbiUser,
                // but sends the change through UpdateGroupUserAsync.
                await _powerBIClientWrapper.UpdateGroupUserAsync(pbiClient, tenantModel.TenantId, groupUser);
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }
    }
}
