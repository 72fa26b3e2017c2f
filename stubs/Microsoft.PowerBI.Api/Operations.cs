// Stand-in for the Microsoft.PowerBI.Api NuGet package (not served here), written from this project's callers.
using Microsoft.PowerBI.Api.Models;

namespace Microsoft.PowerBI.Api
{
    // Operation groups of PowerBIClient. Their names end in "Operations" so that they never clash with the
    // model types of the same stem (Reports, Datasets, EmbedToken, ...) when both namespaces are imported.

    public abstract class OperationsBase
    {
        protected OperationsBase(PowerBIClient client) => Client = client;
        public PowerBIClient Client { get; }
        private protected Task<T> Get<T>(string path, CancellationToken ct) => Client.SendAsync<T>(HttpMethod.Get, path, null, ct);
        private protected Task<T> Post<T>(string path, object body, CancellationToken ct) => Client.SendAsync<T>(HttpMethod.Post, path, body, ct);
        private protected Task<T> Put<T>(string path, object body, CancellationToken ct) => Client.SendAsync<T>(HttpMethod.Put, path, body, ct);
        private protected Task Send(HttpMethod method, string path, object body, CancellationToken ct) => Client.SendAsync(method, path, body, ct);
        private protected Task Delete(string path, CancellationToken ct) => Client.SendAsync(HttpMethod.Delete, path, null, ct);
        /// <summary>
        /// The whole reply is read into a byte array and wrapped in a read-only MemoryStream before
        /// the caller gets it, so a large export sits fully in memory. The library returns the
        /// reply's content stream instead.
        /// </summary>
        private protected async Task<Stream> GetStream(string path, CancellationToken ct) => new MemoryStream(await Client.SendAsync(HttpMethod.Get, path, null, ct).ConfigureAwait(false), false);
        private protected static T Sync<T>(Task<T> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
    }

    public class ReportsOperations : OperationsBase
    {
        internal ReportsOperations(PowerBIClient client) : base(client) { }
        private static string R(Guid groupId, Guid reportId) => $"groups/{groupId}/reports/{reportId}";

        public Task<Reports> GetReportsInGroupAsync(Guid groupId, CancellationToken ct = default) => Get<Reports>($"groups/{groupId}/reports", ct);
        public Task<Report> GetReportInGroupAsync(Guid groupId, Guid reportId, CancellationToken ct = default) => Get<Report>(R(groupId, reportId), ct);
        /// <summary>The group-scoped overload of GetReport: the same request as <see cref="GetReportInGroupAsync"/>.</summary>
        public Task<Report> GetReportAsync(Guid groupId, Guid reportId, CancellationToken ct = default) => GetReportInGroupAsync(groupId, reportId, ct);
        public Task DeleteReportInGroupAsync(Guid groupId, Guid reportId, CancellationToken ct = default) => Delete(R(groupId, reportId), ct);
        public Task<EmbedToken> GenerateTokenInGroupAsync(Guid groupId, Guid reportId, GenerateTokenRequest requestParameters, CancellationToken ct = default)
            => Post<EmbedToken>(R(groupId, reportId) + "/GenerateToken", requestParameters, ct);
        public Task<Pages> GetPagesInGroupAsync(Guid groupId, Guid reportId, CancellationToken ct = default) => Get<Pages>(R(groupId, reportId) + "/pages", ct);
        public Task<Report> CloneReportInGroupAsync(Guid groupId, Guid reportId, CloneReportRequest requestParameters, CancellationToken ct = default)
            => Post<Report>(R(groupId, reportId) + "/Clone", requestParameters, ct);

        public Task<Export> ExportToFileInGroupAsync(Guid groupId, Guid reportId, ExportReportRequest requestParameters, CancellationToken ct = default)
            => Post<Export>(R(groupId, reportId) + "/ExportTo", requestParameters, ct);
        public Task<Export> GetExportToFileStatusInGroupAsync(Guid groupId, Guid reportId, string exportId, CancellationToken ct = default)
            => Get<Export>(R(groupId, reportId) + "/exports/" + PowerBIClient.E(exportId), ct);
        public Export GetExportToFileStatusInGroup(Guid groupId, Guid reportId, string exportId) => Sync(GetExportToFileStatusInGroupAsync(groupId, reportId, exportId));
        public Task<Stream> GetFileOfExportToFileInGroupAsync(Guid groupId, Guid reportId, string exportId, CancellationToken ct = default)
            => GetStream(R(groupId, reportId) + "/exports/" + PowerBIClient.E(exportId) + "/file", ct);
        public Stream GetFileOfExportToFileInGroup(Guid groupId, Guid reportId, string exportId) => Sync(GetFileOfExportToFileInGroupAsync(groupId, reportId, exportId));
    }

    public class DatasetsOperations : OperationsBase
    {
        internal DatasetsOperations(PowerBIClient client) : base(client) { }
        public Task<Datasets> GetDatasetsInGroupAsync(Guid groupId, CancellationToken ct = default) => Get<Datasets>($"groups/{groupId}/datasets", ct);
        public Task DeleteDatasetInGroupAsync(Guid groupId, string datasetId, CancellationToken ct = default) => Delete($"groups/{groupId}/datasets/{PowerBIClient.E(datasetId)}", ct);
    }

    public class DashboardsOperations : OperationsBase
    {
        internal DashboardsOperations(PowerBIClient client) : base(client) { }
        public Task<Dashboards> GetDashboardsInGroupAsync(Guid groupId, CancellationToken ct = default) => Get<Dashboards>($"groups/{groupId}/dashboards", ct);
        public Task DeleteDashboardInGroupAsync(Guid groupId, Guid dashboardId, CancellationToken ct = default) => Delete($"groups/{groupId}/dashboards/{dashboardId}", ct);
        public Task<EmbedToken> GenerateTokenInGroupAsync(Guid groupId, Guid dashboardId, GenerateTokenRequest requestParameters, CancellationToken ct = default)
            => Post<EmbedToken>($"groups/{groupId}/dashboards/{dashboardId}/GenerateToken", requestParameters, ct);
    }

    public class EmbedTokenOperations : OperationsBase
    {
        internal EmbedTokenOperations(PowerBIClient client) : base(client) { }
        public Task<EmbedToken> GenerateTokenAsync(GenerateTokenRequestV2 requestParameters, CancellationToken ct = default) => Post<EmbedToken>("GenerateToken", requestParameters, ct);
    }

    public class GroupsOperations : OperationsBase
    {
        internal GroupsOperations(PowerBIClient client) : base(client) { }
        /// <summary>
        /// Sends no $filter, $top or $skip, which the library's GetGroupsAsync accepts, so the
        /// reply is always one unfiltered listing.
        /// </summary>
        public Task<Groups> GetGroupsAsync(CancellationToken ct = default) => Get<Groups>("groups", ct);
        public Task<Group> CreateGroupAsync(GroupCreationRequest requestParameters, CancellationToken ct = default) => Post<Group>("groups", requestParameters, ct);
        public Task UpdateGroupAsync(Guid groupId, UpdateGroupRequest requestParameters, CancellationToken ct = default) => Send(HttpMethod.Patch, $"groups/{groupId}", requestParameters, ct);
        public Task DeleteGroupAsync(Guid groupId, CancellationToken ct = default) => Delete($"groups/{groupId}", ct);
        public Task AssignToCapacityAsync(Guid groupId, AssignToCapacityRequest requestParameters, CancellationToken ct = default)
            => Send(HttpMethod.Post, $"groups/{groupId}/AssignToCapacity", requestParameters, ct);

        public Task<GroupUsers> GetGroupUsersAsync(Guid groupId, CancellationToken ct = default) => Get<GroupUsers>($"groups/{groupId}/users", ct);
        public Task<GroupUsers> GetGroupUsersAsAdminAsync(Guid groupId, CancellationToken ct = default) => Get<GroupUsers>($"admin/groups/{groupId}/users", ct);
        public Task AddGroupUserAsync(Guid groupId, GroupUser userDetails, CancellationToken ct = default) => Send(HttpMethod.Post, $"groups/{groupId}/users", userDetails, ct);
        public Task UpdateGroupUserAsync(Guid groupId, GroupUser userDetails, CancellationToken ct = default) => Send(HttpMethod.Put, $"groups/{groupId}/users", userDetails, ct);
        public Task DeleteUserInGroupAsync(Guid groupId, string user, CancellationToken ct = default) => Delete($"groups/{groupId}/users/{PowerBIClient.E(user)}", ct);
    }

    public class CapacitiesOperations : OperationsBase
    {
        internal CapacitiesOperations(PowerBIClient client) : base(client) { }
        public Task<Capacities> GetCapacitiesAsync(CancellationToken ct = default) => Get<Capacities>("capacities", ct);
    }

    public class ProfilesOperations : OperationsBase
    {
        internal ProfilesOperations(PowerBIClient client) : base(client) { }
        public Task<ServicePrincipalProfiles> GetProfilesAsync(CancellationToken ct = default) => Get<ServicePrincipalProfiles>("profiles", ct);
        public Task<ServicePrincipalProfile> CreateProfileAsync(CreateOrUpdateProfileRequest requestParameters, CancellationToken ct = default)
            => Post<ServicePrincipalProfile>("profiles", requestParameters, ct);
        public Task<ServicePrincipalProfile> UpdateProfileAsync(Guid profileId, CreateOrUpdateProfileRequest requestParameters, CancellationToken ct = default)
            => Put<ServicePrincipalProfile>($"profiles/{profileId}", requestParameters, ct);
        public Task DeleteProfileAsync(Guid profileId, CancellationToken ct = default) => Delete($"profiles/{profileId}", ct);
    }
}
