/*
 * Defines groups and their create and update requests, the results of assigning users or assets to
 * a group, and the asset-role rows used in those assignments. Each assignment result reports a
 * status, a success count and an error object whose message has preset text and which lists the
 * identifiers that failed. DefaultValue(null) on RoleId and Error only documents null as the
 * default; it does not set anything.
 */
using System.ComponentModel;

namespace TELTARO.BIHub.API.Admin.Models
{
    public class GroupModel
    {
        public Guid GroupId { get; set; }
        public Guid TenantId { get; set; }
        /// <summary>
        /// Nullable, so a group may have no role.
        /// </summary>
        public Guid? RoleId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    public class GroupCreateRequest
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }

        [DefaultValue(null)]
        public Guid? RoleId { get; set; }

    }

    public class GroupUpdateRequest
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }

        [DefaultValue(null)]
        public Guid? RoleId { get; set; }

    }

    public class UserGroupResponse
    {
        public GroupAssignmentResponseErrorStatus Status { get; set; }
        public int SuccessCount { get; set; }
        [DefaultValue(null)]
        public UserGroupResponseError Error { get; set; }
    }

    public class UserGroupResponseError
    {
        /// <summary>
        /// Preset at construction, so a result that only fills UnsuccessfulUsers still carries this
        /// text.
        /// </summary>
        public string Message { get; set; } = "Users doesn't belong to the given tenant.";
        public List<Guid>? UnsuccessfulUsers { get; set; }
    }

    public class AssetGroupResponse
    {
        public GroupAssignmentResponseErrorStatus Status { get; set; }
        public int SuccessCount { get; set; }
        [DefaultValue(null)]
        public AssetGroupResponseError Error { get; set; }
    }


    public class AssetGroup
    {
        public Guid AssetId { get; set; }
        public string AssetName { get; set; }
        public string AssetType { get; set; }
        public Guid? DatasetId { get; set; }
        /// <summary>
        /// Held as a string, unlike the Guid DatasetId above.
        /// </summary>
        public string? BindedDatasetId { get; set; }
        public Guid RoleId { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// One asset-role pairing can carry several RlsRole names.
        /// </summary>
        public List<string> RlsRole { get; set; }
    }

    public class AssetGroupResponseError
    {
        /// <summary>
        /// The preset text covers both failure causes, so it does not say which cause applied to
        /// each listed asset.
        /// </summary>
        public string Message { get; set; } = "Assets doesn't belong to the given tenant or invalid roleIds provided.";
        public List<Guid>? UnsuccessfulAssets { get; set; }
    }

    public class AssetRoleType
    {
        public Guid AssetId { get; set; }
        public Guid RoleId { get; set; }
        /// <summary>
        /// Nullable here, unlike the list on AssetGroup.
        /// </summary>
        public List<string>? RlsRole { get; set; }
    }
}
