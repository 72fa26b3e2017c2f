using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;
using System.Diagnostics.CodeAnalysis;

namespace TELTARO.BIHub.API.Admin.Common
{
    /// <summary>
    /// Each method forwards its arguments unchanged to the matching PowerBIClient operation and
    /// returns the SDK result. The caller supplies the client, so the identity a call runs as
    /// depends on which GetPowerBIClient overload built it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PowerBIClientWrapper : IPowerBIClientWrapper
    {
        /// <summary>
        /// Get list of reports within a workspace
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="workspaceId"></param>
        /// <returns></returns>

        public async Task<Reports> GetReportsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            return await powerBIClient.Reports.GetReportsInGroupAsync(workspaceId);
        }

        /// <summary>
        /// Get list of pages in a report
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="workspaceId"></param>
        /// <param name="reportId"></param>
        /// <returns></returns>
        public async Task<Pages> GetPagesInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId)
        {
            return await powerBIClient.Reports.GetPagesInGroupAsync(workspaceId, reportId);
        }

        /// <summary>
        /// Get list of dashboards within a workspace
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="workspaceId"></param>
        /// <returns></returns>

        public async Task<Dashboards> GetDashboardsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            return await powerBIClient.Dashboards.GetDashboardsInGroupAsync(workspaceId);
        }

        /// <summary>
        /// Get list of datasets within a workspace
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="workspaceId"></param>
        /// <returns></returns>
        public async Task<Datasets> GetDatasetsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            return await powerBIClient.Datasets.GetDatasetsInGroupAsync(workspaceId);
        }

        /// <summary>
        /// List of all capacities which can be accessed by the calling user.
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <returns></returns>
        public async Task<Capacities> GetCapacitiesAsync(PowerBIClient powerBIClient)
        {
            return await powerBIClient.Capacities.GetCapacitiesAsync();
        }

        /// <summary>
        /// Assign a workspace to a capacity (Premium capacity / Embedded capacity)
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="TenantId"></param>
        /// <param name="assignToCapacityRequest"></param>
        /// <returns></returns>
        public async Task AssignToCapacityAsync(PowerBIClient powerBIClient, Guid TenantId, AssignToCapacityRequest assignToCapacityRequest)
        {
            await powerBIClient.Groups.AssignToCapacityAsync(TenantId, assignToCapacityRequest);
        }

        /// <summary>
        /// Add a user to an app workspace
        /// </summary>        
        /// <param name="powerBIClient"></param>
        /// <param name="TenantId"></param>
        /// <param name="groupUser"></param>
        /// <returns></returns>
        public async Task AddGroupUserAsync(PowerBIClient powerBIClient, Guid TenantId, GroupUser groupUser)
        {
            await powerBIClient.Groups.AddGroupUserAsync(TenantId, groupUser);
        }

        /// <summary>
        /// Delete a user from an app workspace
        /// </summary>       
        /// <param name="powerBIClient"></param>
        /// <param name="workspaceId"></param>
        /// <param name="userEmail"></param>
        /// <returns></returns>
        public async Task DeleteUserInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, string userEmail)
        {
            await powerBIClient.Groups.DeleteUserInGroupAsync(workspaceId, userEmail);
        }

        /// <summary>
        /// Get the users of an app workspace
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="workspaceId"></param>
        /// <returns></returns>
        public async Task<GroupUsers> GetGroupUsersAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            return await powerBIClient.Groups.GetGroupUsersAsync(workspaceId);
        }

        /// <summary>
        /// Get the users of an app workspace as admin
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="workspaceId"></param>
        /// <returns></returns>
        public async Task<GroupUsers> GetGroupUsersAsAdminAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            return await powerBIClient.Groups.GetGroupUsersAsAdminAsync(workspaceId);
        }

        /// <summary>
        /// Update a user's access rights in an app workspace
        /// </summary>       
        /// <param name="powerBIClient"></param>
        /// <param name="TenantId"></param>
        /// <param name="groupUser"></param>
        /// <returns></returns>
        public async Task UpdateGroupUserAsync(PowerBIClient powerBIClient, Guid TenantId, GroupUser groupUser)
        {
            await powerBIClient.Groups.UpdateGroupUserAsync(TenantId, groupUser);
        }

        /// <summary>
        /// Create a new service principal profile
        /// </summary>
        /// <param name="powerBIClient"></param>
        /// <param name="tenantName"></param>
        /// <returns></returns>
        public async Task<ServicePrincipalProfile> CreateProfileAsync(PowerBIClient powerBIClient, string tenantName)
        {
            // The profile's display name is the tenant name.
            return await powerBIClient.Profiles.CreateProfileAsync(new CreateOrUpdateProfileRequest(displayName: tenantName));
        }

        public async Task<ServicePrincipalProfiles> GetProfilesAsync(PowerBIClient powerBIClient)
        {
            return await powerBIClient.Profiles.GetProfilesAsync();
        }

        public async Task DeleteProfileAsync(PowerBIClient powerBIClient, Guid servicePrincipleProfileId)
        {
            await powerBIClient.Profiles.DeleteProfileAsync(servicePrincipleProfileId);
        }

        public async Task<Group> CreateGroupAsync(PowerBIClient powerBIClient, GroupCreationRequest groupCreationRequest)
        {
            return await powerBIClient.Groups.CreateGroupAsync(groupCreationRequest);
        }

        public async Task DeleteGroupAsync(PowerBIClient powerBIClient, Guid workspaceId)
        {
            await powerBIClient.Groups.DeleteGroupAsync(workspaceId);
        }
        /// <summary>
        /// Returns only the workspaces visible to the identity the client was built for.
        /// </summary>
        public async Task<Groups> GetGroupsAsync(PowerBIClient powerBIClient)
        {
            return await powerBIClient.Groups.GetGroupsAsync();
        }
        public async Task<ServicePrincipalProfile> UpdateProfileAsync(PowerBIClient powerBIClient, Guid profileId, string displayName)
        {
            var createOrUpdateProfileRequest = new CreateOrUpdateProfileRequest(displayName: displayName);
            return await powerBIClient.Profiles.UpdateProfileAsync(profileId, createOrUpdateProfileRequest);
        }
        /// <summary>
        /// tenantId is passed as the workspace id. Only Name is set, so the call renames the
        /// workspace.
        /// </summary>
        public async Task UpdateGroupAsync(PowerBIClient pbiClient, Guid tenantId, string displayName)
        {
            await pbiClient.Groups.UpdateGroupAsync(tenantId, new UpdateGroupRequest()
            {
                Name = displayName
            });
        }
        /// <summary>
        /// create Power BI client
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="credentials"></param>
        /// <returns></returns>

        public PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials)
        {
            return new PowerBIClient(baseUri, credentials);
        }

        /// <summary>
        /// Provide a profile object ID to operate on behalf of a specific profile.
        /// </summary>
        /// <returns></returns>
        public PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials, Guid profileObjectId)
        {

            return new PowerBIClient(baseUri, credentials, profileObjectId);
        }

    }
}
