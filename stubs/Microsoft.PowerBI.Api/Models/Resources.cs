// Stand-in for the Microsoft.PowerBI.Api NuGet package (not served here), written from this project's callers.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Microsoft.PowerBI.Api.Models
{
    // Resources returned by the service. JSON names are the REST API's (camelCase) whoever serializes them.

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Report
    {
        /// <summary>
        /// Report holds only these six properties here. The library's Report has more, such as
        /// Description, so callers cannot read those through this stub.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DatasetId { get; set; }
        public string EmbedUrl { get; set; }
        public string WebUrl { get; set; }
        /// <summary>"PowerBIReport" or "PaginatedReport".</summary>
        public string ReportType { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Page
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int? Order { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Dataset
    {
        /// <summary>The dataset id (a GUID string).</summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public bool? IsEffectiveIdentityRequired { get; set; }
        public bool? IsEffectiveIdentityRolesRequired { get; set; }
        public string CreateReportEmbedURL { get; set; }
        public string WebUrl { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Dashboard
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public string EmbedUrl { get; set; }
        public string WebUrl { get; set; }
    }

    /// <summary>A workspace.</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Group
    {
        /// <summary>
        /// Group has only Id, Name and CapacityId here. The library's Group also has IsReadOnly and
        /// IsOnDedicatedCapacity.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? CapacityId { get; set; }
    }

    /// <summary>A workspace member. Identifier: e-mail (users) or object/profile id (apps).</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GroupUser
    {
        public GroupUserAccessRight? GroupUserAccessRight { get; set; }
        public string Identifier { get; set; }
        public PrincipalType? PrincipalType { get; set; }
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public string GraphId { get; set; }
        public ServicePrincipalProfile Profile { get; set; }
    }

    /// <summary>A Power BI user (named by the callers only through a using alias).</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class User
    {
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ServicePrincipalProfile
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Capacity
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public string Sku { get; set; }
        /// <summary>e.g. "Active", "Suspended".</summary>
        public string State { get; set; }
        public string Region { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class EmbedToken
    {
        public string Token { get; set; }
        public Guid TokenId { get; set; }
        public DateTime Expiration { get; set; }
    }

    /// <summary>An export-to-file job.</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Export
    {
        public string Id { get; set; }
        public DateTime? CreatedDateTime { get; set; }
        public DateTime? LastActionDateTime { get; set; }
        public Guid? ReportId { get; set; }
        public string ReportName { get; set; }
        public ExportState? Status { get; set; }
        public int? PercentComplete { get; set; }
        public string ResourceLocation { get; set; }
        /// <summary>With the leading dot, e.g. ".pdf".</summary>
        public string ResourceFileExtension { get; set; }
        public DateTime? ExpirationTime { get; set; }
    }

    // OData lists: {"value":[...]}
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ODataList<T>
    {
        /// <summary>
        /// Value starts as an empty list, so a reply without "value" still reads as empty. The
        /// library's generated list models leave it null and also carry odata.context.
        /// </summary>
        public IList<T> Value { get; set; } = new List<T>();
    }
    public class Reports : ODataList<Report> { }
    public class Pages : ODataList<Page> { }
    public class Datasets : ODataList<Dataset> { }
    public class Dashboards : ODataList<Dashboard> { }
    public class Groups : ODataList<Group> { }
    public class GroupUsers : ODataList<GroupUser> { }
    public class ServicePrincipalProfiles : ODataList<ServicePrincipalProfile> { }
    public class Capacities : ODataList<Capacity> { }
}
