/*
 * Creates, deletes and lists Power BI workspaces. The token manager supplies two kinds of client:
 * one tied to a service principal profile, and one from `GetPowerBiClient()` that is obtained
 * without a profile id. The profile-free client lists every workspace and deletes a profile after
 * a failed create. Each method rethrows `HttpOperationException` as `HttpRequestException` with
 * the response status code.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.PowerBI.Api.Models;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class WorkspaceService : IWorkspaceService
    {
        public ITokenManager _tokenManager;
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public WorkspaceService(ITokenManager tokenManager, IPowerBIClientWrapper powerBIClientWrapper)
        {
            _tokenManager = tokenManager;
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        /// <summary>
        /// Returns the id of the new workspace. If creation fails, the service principal profile
        /// itself is deleted before the error is rethrown. Callers must therefore not reuse
        /// `servicePrincipalProfileId` after this throws.
        /// </summary>
        public async Task<Guid> CreateWorkspace(string workspaceName, Guid servicePrincipalProfileId)
        {
            try
            {
                var groupCreationRequest = new GroupCreationRequest(workspaceName);
                var powerBIClient = await _tokenManager.GetPowerBIClient(servicePrincipalProfileId);
                var group = await _powerBIClientWrapper.CreateGroupAsync(powerBIClient, groupCreationRequest);
                return group.Id;
            }
            catch (Microsoft.Rest.HttpOperationException ex)
            {
                // The profile is deleted through the client obtained without a profile id. If this
                // deletion throws, that exception propagates instead of the `HttpRequestException`
                // below.
                var powerBIClient = await _tokenManager.GetPowerBiClient();
                await _powerBIClientWrapper.DeleteProfileAsync(powerBIClient, servicePrincipalProfileId);
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }

        }

        public async Task DeleteWorkspace(Guid workspaceId, Guid servicePrincipalProfileId)
        {
            try
            {
                var powerBIClient = await _tokenManager.GetPowerBIClient(servicePrincipalProfileId);
                await _powerBIClientWrapper.DeleteGroupAsync(powerBIClient, workspaceId);
            }
            catch (Microsoft.Rest.HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }


        /// <summary>
        /// Lists workspaces with the profile-free client rather than one tied to a profile.
        /// </summary>
        public async Task<Groups> GetAllWorkspaces()
        {
            try
            {
                var powerBIClient = await _tokenManager.GetPowerBiClient();
                var workspaces = await _powerBIClientWrapper.GetGroupsAsync(powerBIClient);
                return workspaces;

            }
            catch (Microsoft.Rest.HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// Returns the first workspace visible to the profile, in the order the service lists them.
        /// Returns null when the profile sees none.
        /// </summary>
        public async Task<Group?> GetWorkspace(Guid servicePrincipleProfileId)
        {
            try
            {
                var powerBIClient = await _tokenManager.GetPowerBIClient(servicePrincipleProfileId);
                var workspaces = await _powerBIClientWrapper.GetGroupsAsync(powerBIClient);
                if (workspaces.Value.Count > 0)
                {
                    return workspaces.Value[0];
                }
                return null;
            }
            catch (Microsoft.Rest.HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// Returns the full collection visible to the profile, unfiltered, including an empty one.
        /// </summary>
        public async Task<Groups?> GetWorkspaceForMissingDataInDB(Guid servicePrincipleProfileId)
        {
            try
            {
                var powerBIClient = await _tokenManager.GetPowerBIClient(servicePrincipleProfileId);
                var workspaces = await _powerBIClientWrapper.GetGroupsAsync(powerBIClient);
                return workspaces;
            }
            catch (Microsoft.Rest.HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }
    }
}
