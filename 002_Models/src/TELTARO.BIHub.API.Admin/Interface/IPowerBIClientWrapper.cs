/*
 * Wraps Power BI REST operations: reading a workspace's reports, pages, dashboards and datasets,
 * managing workspace users and capacity assignment, and creating, listing, updating and deleting
 * service principal profiles and workspaces. Every operation takes the PowerBIClient as its first
 * argument, so one wrapper serves any client the two GetPowerBIClient overloads produce.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IPowerBIClientWrapper
    {
        Task<Reports> GetReportsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task<Pages> GetPagesInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, Guid reportId);
        Task<Dashboards> GetDashboardsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task<Datasets> GetDatasetsInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task<Capacities> GetCapacitiesAsync(PowerBIClient powerBIClient);
        /// <summary>
        /// AssignToCapacityAsync, AddGroupUserAsync, UpdateGroupUserAsync and UpdateGroupAsync name
        /// their target id TenantId or tenantId, while the read and delete methods name it
        /// workspaceId.
        /// </summary>
        Task AssignToCapacityAsync(PowerBIClient powerBIClient, Guid TenantId, AssignToCapacityRequest assignToCapacityRequest);
        Task AddGroupUserAsync(PowerBIClient powerBIClient, Guid TenantId, GroupUser groupUser);
        Task DeleteUserInGroupAsync(PowerBIClient powerBIClient, Guid workspaceId, string userEmail);
        /// <summary>
        /// A workspace's users can be listed two ways, GetGroupUsersAsync and the AsAdmin variant,
        /// both keyed by workspace id.
        /// </summary>
        Task<GroupUsers> GetGroupUsersAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task<GroupUsers> GetGroupUsersAsAdminAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task UpdateGroupUserAsync(PowerBIClient powerBIClient, Guid TenantId, GroupUser groupUser);
        Task<ServicePrincipalProfile> CreateProfileAsync(PowerBIClient powerBIClient, string tenantName);
        Task<ServicePrincipalProfiles> GetProfilesAsync(PowerBIClient powerBIClient);
        Task DeleteProfileAsync(PowerBIClient powerBIClient, Guid servicePrincipleProfileId);
        Task<Group> CreateGroupAsync(PowerBIClient powerBIClient, GroupCreationRequest groupCreationRequest);
        Task DeleteGroupAsync(PowerBIClient powerBIClient, Guid workspaceId);
        Task<Groups> GetGroupsAsync(PowerBIClient powerBIClient);
        Task<ServicePrincipalProfile> UpdateProfileAsync(PowerBIClient powerBIClient, Guid profileId, string displayName);
        Task UpdateGroupAsync(PowerBIClient pbiClient, Guid tenantId, string displayName);
        /// <summary>
        /// The overload without a profile id gives a client for the service principal itself; the
        /// one with profileObjectId gives a client scoped to that profile.
        /// </summary>
        PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials);
        PowerBIClient GetPowerBIClient(Uri baseUri, ServiceClientCredentials credentials, Guid profileObjectId);
    }
}
