using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Testing;
using MySqlConnector;
using TELTARO.BIHub.API.Controllers;

// the tests share one database and one Power BI stand-in (e.g. the single branding row): one class at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BIHub.Tests;

/// <summary>
/// The user API from its own Program, and a tenant put in place as an upload and an admin would: a service-principal
/// profile with its workspace and assets in the Power BI stand-in, the same tenant and assets in the database, and a
/// signed-in user who owns them.
/// </summary>
public sealed class UserApiFixture : IAsyncLifetime
{
    public const string AzureUrl = "https://localhost:5443";
    public const string TenantOfSignIn = "00000000-0000-0000-0000-0000000000aa";
    /// <summary>
    /// One shared client without authorization, for the test endpoints and the token request.
    /// </summary>
    public static readonly HttpClient Azure = new() { BaseAddress = new Uri(AzureUrl) };
    public WebApplicationFactory<BrandingDetailController> Factory { get; } = new();
    public Guid TenantId { get; private set; }
    public Guid ProfileId { get; private set; }
    public Guid DatasetId { get; private set; }
    public Guid ReportId { get; private set; }
    public Guid DashboardId { get; private set; }
    public Guid UserId { get; private set; }
    public string Email { get; } = $"owner-{Guid.NewGuid():N}@contoso.test";
    public HttpClient Client { get; private set; }

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("IDENTITY_ENDPOINT", "http://127.0.0.1:5080/msi/token"); // plain HTTP: 003's AppAuthentication fails the revocation check on HTTPS
        Environment.SetEnvironmentVariable("IDENTITY_HEADER", "bihub-msi-secret");
        // A client of its own, so the shared Azure client never carries the service principal's
        // bearer header.
        var servicePrincipal = new HttpClient { BaseAddress = new Uri(AzureUrl) };
        servicePrincipal.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await ServicePrincipalToken());
        // The profile comes first, because the workspace group is created with its id. The
        // tenant's id is the group's id.
        ProfileId = Id(await Post(servicePrincipal, "v1.0/myorg/profiles", new { displayName = "Contoso " + Guid.NewGuid() }));
        TenantId = Id(await Post(Azure, "/test/groups", new { name = "Contoso " + Guid.NewGuid(), profileId = ProfileId }));
        // The Tenant row points at the same profile the group was made with.
        await Sql("INSERT INTO Tenant (TenantId, TenantName, ServicePrincipalProfileId) VALUES (@t, @n, @p)",
            ("t", TenantId), ("n", "Contoso " + TenantId), ("p", ProfileId));
        (UserId, Client) = await SignIn(Email);
        // The dataset comes before the report, whose seed names it. Both carry the Europe role, so
        // both are stored as needing an effective identity.
        DatasetId = await AddAsset("Dataset", new { name = "Sales", roles = new[] { "Europe" } }, rlsRole: "Europe");
        ReportId = await AddAsset("Report", new { name = "Sales report", datasetId = DatasetId, pages = new[] { "Overview", "Details" } }, rlsRole: "Europe");
        // No rlsRole, so the dashboard is stored without an effective identity.
        DashboardId = await AddAsset("Dashboard", new { displayName = "Sales board" });
    }

    public Task DisposeAsync() => Factory.DisposeAsync().AsTask();

    /// <summary>Seeds an asset into the tenant's workspace and maps it to a user with a role (Owner by default).</summary>
    public async Task<Guid> AddAsset(string type, object seed, Guid? userId = null, string role = "Owner", string rlsRole = null)
    {
        // The type goes into the path lower-cased with an "s": "Report" posts to .../reports.
        var asset = await Post(Azure, $"/test/groups/{TenantId}/{type.ToLower()}s", seed);
        var assetId = Id(asset);
        // Page names become a JSON array of objects: ["Overview","Details"] is stored as
        // [{"name":"Overview"},{"name":"Details"}]. Without pages the column is NULL.
        var pages = asset["pages"] is JsonArray p ? new JsonArray(p.Select(x => (JsonNode)new JsonObject { ["name"] = x?.ToString() }).ToArray()).ToJsonString() : null;
        // Dashboards have displayName instead of name. A missing embed or web URL is stored as an
        // empty string, and ReportType is set only for reports.
        await Sql("INSERT INTO Asset (AssetId, TenantId, AssetType, AssetName, EmbedUrl, WebUrl, DatasetId, ReportType, ReportPages, IsEffectiveIdentityRequired) " +
                  "VALUES (@a, @t, @type, @n, @e, @w, @d, @rt, @pages, @rls)",
            ("a", assetId), ("t", TenantId), ("type", type), ("n", (string)(asset["name"] ?? asset["displayName"])),
            ("e", (string)asset["embedUrl"] ?? ""), ("w", (string)asset["webUrl"] ?? ""), ("d", (string)asset["datasetId"]),
            ("rt", type == "Report" ? "PowerBIReport" : null), ("pages", pages), ("rls", rlsRole != null));
        await Map(userId ?? UserId, assetId, role, rlsRole);
        return assetId;
    }

    /// <summary>
    /// The role id is looked up by name, so an unknown role inserts no row and raises no error.
    /// </summary>
    public Task Map(Guid userId, Guid assetId, string role, string rlsRole = null) =>
        Sql("INSERT INTO UserRoleMapping (UserId, TenantId, AssetId, RoleId, RlsRole) SELECT @u, @t, @a, RoleId, @r FROM Role WHERE RoleName = @role",
            ("u", userId), ("t", TenantId), ("a", assetId), ("role", role), ("r", rlsRole));

    /// <summary>A user signed in at the stand-in and registered in the database; the client sends the user's token.</summary>
    public async Task<(Guid UserId, HttpClient Client)> SignIn(string email)
    {
        var token = await Post(Azure, "/test/usertoken", new { email });
        var userId = Guid.Parse((string)token["objectId"]);
        // INSERT IGNORE leaves a user already in the table as it is, so signing the same user in
        // again does not fail.
        await Sql("INSERT IGNORE INTO Users (UserId) VALUES (@u)", ("u", userId));
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
        return (userId, client);
    }

    public static async Task<JsonObject> Post(HttpClient client, string path, object body)
    {
        var response = await client.PostAsJsonAsync(path, body);
        response.EnsureSuccessStatusCode();
        // A JSON null body gives null rather than an object.
        return (await response.Content.ReadFromJsonAsync<JsonNode>())?.AsObject();
    }

    public static async Task Sql(string sql, params (string Name, object Value)[] parameters) => await SqlValue(sql, parameters);

    /// <summary>Runs the SQL on the database behind the SQL stand-in; the first value it selects, if any.</summary>
    public static async Task<object> SqlValue(string sql, params (string Name, object Value)[] parameters)
    {
        // A connection per call, closed when the call ends.
        await using var connection = new MySqlConnection("Server=127.0.0.1;User ID=bihub;Password=bihub;Database=bihub");
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            // Guids are sent as their hyphenated lower-case text.
            command.Parameters.AddWithValue(name, value is Guid g ? g.ToString() : value);
        }
        // The first column of the first row, or null when nothing is selected.
        return await command.ExecuteScalarAsync();
    }

    private static Guid Id(JsonObject json) => Guid.Parse((string)json["id"]);

    private static async Task<string> ServicePrincipalToken()
    {
        var response = await Azure.PostAsync($"/tfp/bihub/{TenantOfSignIn}/oauth2/v2.0/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = "00000000-0000-0000-0000-0000000000c1",
            ["client_secret"] = "bihub-sp-secret;User Id=bihub;Password=bihub",
            ["scope"] = "https://analysis.windows.net/powerbi/api/.default",
        }));
        response.EnsureSuccessStatusCode();
        return (string)(await response.Content.ReadFromJsonAsync<JsonNode>())["access_token"];
    }
}
