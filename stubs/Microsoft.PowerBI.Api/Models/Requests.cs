// Stand-in for the Microsoft.PowerBI.Api NuGet package (not served here), written from this project's callers.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Microsoft.PowerBI.Api.Models
{
    // Request bodies. JSON names are the REST API's (camelCase); null members are left out of the request.

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ExportReportRequest
    {
        public FileFormat Format { get; set; }
        public PowerBIReportExportConfiguration PowerBIReportConfiguration { get; set; }
        public PaginatedReportExportConfiguration PaginatedReportConfiguration { get; set; }
    }

    /// <summary>
    /// This class is empty in this stub, so no paginated-report options are sent. The library's
    /// class carries members such as identities, format settings and parameter values.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PaginatedReportExportConfiguration
    {
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PowerBIReportExportConfiguration
    {
        public PowerBIReportExportConfiguration() { }
        public PowerBIReportExportConfiguration(ExportReportSettings settings, string datasetToBind = null)
        {
            Settings = settings;
            DatasetToBind = datasetToBind;
        }
        public ExportReportSettings Settings { get; set; }
        /// <summary>Id of the dataset the report is bound to for this export.</summary>
        public string DatasetToBind { get; set; }
        public IList<ExportReportPage> Pages { get; set; }
        public IList<ExportFilter> ReportLevelFilters { get; set; }
        public IList<EffectiveIdentity> Identities { get; set; }
        public PageBookmark DefaultBookmark { get; set; }
    }

    /// <summary>
    /// This class is empty in this stub, so settings serialize as an empty object. The library's
    /// class has members such as Locale and IncludeHiddenPages.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ExportReportSettings
    {
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ExportReportPage
    {
        public string PageName { get; set; }
        public string VisualName { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ExportFilter
    {
        public ExportFilter() { }
        public ExportFilter(string filter) => Filter = filter;
        /// <summary>A URL-filter expression, e.g. "Store/Territory eq 'NC'".</summary>
        public string Filter { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PageBookmark
    {
        public string Name { get; set; }
        public string State { get; set; }
    }

    /// <summary>Row-level-security identity: user name, the datasets it applies to and its roles.</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class EffectiveIdentity
    {
        public EffectiveIdentity() { }
        public EffectiveIdentity(string username, IList<string> reports = null, IList<string> datasets = null, IList<string> roles = null, string customData = null)
        {
            Username = username;
            Reports = reports;
            Datasets = datasets;
            Roles = roles;
            CustomData = customData;
        }
        public string Username { get; set; }
        public IList<string> Reports { get; set; }
        public IList<string> Datasets { get; set; }
        public IList<string> Roles { get; set; }
        public string CustomData { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CloneReportRequest
    {
        public string Name { get; set; }
        public Guid? TargetWorkspaceId { get; set; }
        public string TargetModelId { get; set; }
    }

    /// <summary>Body of the report/dashboard GenerateToken requests.</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GenerateTokenRequest
    {
        /// <summary>
        /// This stub holds only the access level and identities. The library's GenerateTokenRequest
        /// also has members such as DatasetId, AllowSaveAs and LifetimeInMinutes, which cannot be
        /// set here.
        /// </summary>
        public GenerateTokenRequest(TokenAccessLevel? accessLevel = null, IList<EffectiveIdentity> identities = null)
        {
            AccessLevel = accessLevel;
            Identities = identities;
        }
        public TokenAccessLevel? AccessLevel { get; set; }
        public IList<EffectiveIdentity> Identities { get; set; }
    }

    /// <summary>Body of the multi-item GenerateToken request.</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GenerateTokenRequestV2
    {
        public GenerateTokenRequestV2(IList<GenerateTokenRequestV2Dataset> datasets = null, IList<GenerateTokenRequestV2Report> reports = null,
            IList<GenerateTokenRequestV2TargetWorkspace> targetWorkspaces = null, IList<EffectiveIdentity> identities = null)
        {
            Datasets = datasets;
            Reports = reports;
            TargetWorkspaces = targetWorkspaces;
            Identities = identities;
        }
        public IList<GenerateTokenRequestV2Dataset> Datasets { get; set; }
        public IList<GenerateTokenRequestV2Report> Reports { get; set; }
        public IList<GenerateTokenRequestV2TargetWorkspace> TargetWorkspaces { get; set; }
        public IList<EffectiveIdentity> Identities { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GenerateTokenRequestV2Dataset
    {
        public GenerateTokenRequestV2Dataset() { }
        public GenerateTokenRequestV2Dataset(string id) => Id = id;
        public string Id { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GenerateTokenRequestV2Report
    {
        public GenerateTokenRequestV2Report() { }
        public GenerateTokenRequestV2Report(Guid id, bool? allowEdit = null) { Id = id; AllowEdit = allowEdit; }
        public Guid Id { get; set; }
        public bool? AllowEdit { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GenerateTokenRequestV2TargetWorkspace
    {
        public GenerateTokenRequestV2TargetWorkspace() { }
        public GenerateTokenRequestV2TargetWorkspace(Guid id) => Id = id;
        public Guid Id { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class AssignToCapacityRequest
    {
        public AssignToCapacityRequest() { }
        /// <summary><see cref="Guid.Empty"/> takes the workspace off its capacity.</summary>
        public AssignToCapacityRequest(Guid capacityId) => CapacityId = capacityId;
        public Guid CapacityId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GroupCreationRequest
    {
        public GroupCreationRequest() { }
        public GroupCreationRequest(string name) => Name = name;
        public string Name { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UpdateGroupRequest
    {
        public string Name { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateOrUpdateProfileRequest
    {
        public CreateOrUpdateProfileRequest() { }
        public CreateOrUpdateProfileRequest(string displayName) => DisplayName = displayName;
        public string DisplayName { get; set; }
    }
}
