/*
 * Runs the user API end to end. Each test calls the API through the fixture's client, which
 * carries the signed-in user's bearer token. Results are checked through the API's own answers,
 * through direct SQL on the shared database, or through the /test/state text of the local Azure
 * endpoint. All tests share one UserApiFixture, so the tenant, user, dataset, report and dashboard
 * it seeds are common to them. Tests that delete something first add their own asset. Json asserts
 * the status code and parses the body in one call.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace BIHub.Tests;

/// <summary>One test per job of the user API, over HTTP through its own pipeline with the user's token.</summary>
public class UserApiJobTests : IClassFixture<UserApiFixture>
{
    private readonly UserApiFixture _api;
    /// <summary>
    /// The fixture's client is read on each use; it is set in the fixture's InitializeAsync, before
    /// any test runs.
    /// </summary>
    private HttpClient Client => _api.Client;

    public UserApiJobTests(UserApiFixture api) => _api = api;

    /// <summary>
    /// The body is read as text before the status is checked, so a wrong status shows both the code
    /// and the body in the failure message.
    /// </summary>
    private static async Task<JsonNode> Json(HttpResponseMessage response, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(expected == response.StatusCode, $"{(int)response.StatusCode}: {body}");
        // An empty body, as a delete may give, comes back as null instead of making JsonNode.Parse
        // throw.
        return body.Length == 0 ? null : JsonNode.Parse(body);
    }

    [Fact]
    public async Task J01_Bookmarks_are_created_listed_read_updated_and_deleted()
    {
        var path = $"/reports/{_api.ReportId}/bookmarks";
        // Bookmarks live under the fixture's report; creation must answer 201 and return the new
        // bookmark's id.
        var created = await Json(await Client.PostAsJsonAsync(path, new { displayName = "Q1", bookmarkState = "state-1", type = "personal" }), HttpStatusCode.Created);
        var bookmarkId = (string)created["reportBookmarkId"];

        Assert.Contains(((JsonArray)await Json(await Client.GetAsync(path))).Select(b => (string)b["reportBookmarkId"]), id => id == bookmarkId);
        // The update changes the name, the state and the type, personal to shared; the read after
        // it checks two of these.
        await Json(await Client.PutAsJsonAsync($"{path}/{bookmarkId}", new { displayName = "Q1 final", bookmarkState = "state-2", type = "shared" }));
        var read = await Json(await Client.GetAsync($"{path}/{bookmarkId}"));
        Assert.Equal("Q1 final", (string)read["displayName"]);
        Assert.Equal("shared", (string)read["type"]);

        await Json(await Client.DeleteAsync($"{path}/{bookmarkId}"));
        // Once the bookmark is deleted, reading it must be refused with 403, not answered with
        // 404.
        await Json(await Client.GetAsync($"{path}/{bookmarkId}"), HttpStatusCode.Forbidden);
    }

    [Fact]
    public async Task J02_Branding_is_read_from_the_database()
    {
        // The table is emptied first because the branding endpoint serves a single row; both
        // statements go in one command.
        await UserApiFixture.Sql("DELETE FROM BrandDetails; INSERT INTO BrandDetails (BrandName, LogoUrl, ImageExtension) VALUES ('Contoso', 'https://logo/contoso.png', 'png')");

        var branding = await Json(await Client.GetAsync("/branding"));

        Assert.Equal("Contoso", (string)branding["brandName"]);
        Assert.Equal("png", (string)branding["imageExtension"]);
    }

    [Fact]
    public async Task J03_Dashboards_are_listed_read_and_deleted()
    {
        // The listing must include the fixture's dashboard, and a read by id must return its name.
        Assert.Contains(((JsonArray)await Json(await Client.GetAsync("/dashboards"))).Select(d => (string)d["assetId"]), id => id == _api.DashboardId.ToString());
        Assert.Equal("Sales board", (string)(await Json(await Client.GetAsync($"/dashboards/{_api.DashboardId}")))["assetName"]);

        // A dashboard of its own is deleted so the shared one stays for other tests; it must then
        // be gone both from the Asset table and from the workspace state.
        var doomed = await _api.AddAsset("Dashboard", new { displayName = "Old board" });
        await Json(await Client.DeleteAsync($"/dashboards/{doomed}"));

        // MySQL returns COUNT(*) as a long, hence 0L.
        Assert.Equal(0L, await UserApiFixture.SqlValue("SELECT COUNT(*) FROM Asset WHERE AssetId = @a", ("a", doomed)));
        // /test/state is read as plain text, so a substring search for the guid is enough.
        Assert.DoesNotContain(doomed.ToString(), await UserApiFixture.Azure.GetStringAsync("/test/state"));
    }

    [Fact]
    public async Task J04_Datasets_to_build_on_are_listed_read_and_deleted()
    {
        Assert.Contains(((JsonArray)await Json(await Client.GetAsync("/datasets"))).Select(d => (string)d["assetId"]), id => id == _api.DatasetId.ToString());
        Assert.Equal("Sales", (string)(await Json(await Client.GetAsync($"/datasets/{_api.DatasetId}")))["assetName"]);

        var doomed = await _api.AddAsset("Dataset", new { name = "Old data" });
        await Json(await Client.DeleteAsync($"/datasets/{doomed}"));

        Assert.Equal(0L, await UserApiFixture.SqlValue("SELECT COUNT(*) FROM Asset WHERE AssetId = @a", ("a", doomed)));
        Assert.DoesNotContain(doomed.ToString(), await UserApiFixture.Azure.GetStringAsync("/test/state"));
    }

    [Fact]
    public async Task J05_Reports_are_listed_by_type_read_and_deleted()
    {
        var reports = (JsonArray)await Json(await Client.GetAsync("/reports?type=report"));
        Assert.Contains(reports.Select(r => (string)r["assetId"]), id => id == _api.ReportId.ToString());
        // The fixture seeds no paginated reports, so this type filter must give an empty list.
        Assert.Empty((JsonArray)await Json(await Client.GetAsync("/reports?type=paginated")));
        Assert.Equal("Sales report", (string)(await Json(await Client.GetAsync($"/reports/{_api.ReportId}")))["assetName"]);

        // Made without pages or an RLS role, on the shared dataset.
        var doomed = await _api.AddAsset("Report", new { name = "Old report", datasetId = _api.DatasetId });
        await Json(await Client.DeleteAsync($"/reports/{doomed}"));

        Assert.Equal(0L, await UserApiFixture.SqlValue("SELECT COUNT(*) FROM Asset WHERE AssetId = @a", ("a", doomed)));
        Assert.DoesNotContain(doomed.ToString(), await UserApiFixture.Azure.GetStringAsync("/test/state"));
    }

    [Fact]
    public async Task J06_A_report_is_cloned_and_a_report_made_in_the_editor_is_saved()
    {
        // Posting a name to a report's path clones it; the clone's id must then be readable as an
        // asset under the new name.
        var clone = await Json(await Client.PostAsJsonAsync($"/reports/{_api.ReportId}", new { name = "Sales copy" }));
        var cloneId = (string)clone["id"];
        Assert.Equal("Sales copy", (string)(await Json(await Client.GetAsync($"/reports/{cloneId}")))["assetName"]);

        // The report is put straight into the workspace through the test endpoint, with no Asset
        // row; save must then register it with 201 so it shows in the type=all listing.
        var edited = await UserApiFixture.Post(UserApiFixture.Azure, $"/test/groups/{_api.TenantId}/reports", new { name = "Made in editor", datasetId = _api.DatasetId, pages = new[] { "Page 1" } });
        var saved = await Json(await Client.PostAsync($"/reports/{edited["id"]}/save", null), HttpStatusCode.Created);

        Assert.Equal("Made in editor", (string)saved["assetName"]);
        Assert.Contains(((JsonArray)await Json(await Client.GetAsync("/reports?type=all"))).Select(r => (string)r["assetId"]), id => id == (string)edited["id"]);
    }

    /// <summary>What an embed token is for: the stand-in writes its scope into the token.</summary>
    private static JsonNode TokenScope(JsonNode embedToken) =>
        JsonNode.Parse(Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Decode(((string)embedToken["token"]).Split('.')[0]))["scope"];

    [Fact]
    public async Task J07_Embed_tokens_are_generated_for_report_dashboard_dataset_and_all_assets()
    {
        // The report's token scope names the report, and the answer also returns the report asset,
        // whose embed URL must match the Asset row.
        var report = await Json(await Client.PostAsJsonAsync("/reports/generateEmbedToken", new { reportId = _api.ReportId }));
        Assert.Equal(_api.ReportId.ToString(), (string)TokenScope(report["embedToken"])["reportId"]);
        Assert.Equal(_api.ReportId.ToString(), (string)report["report"]["assetId"]);
        Assert.Equal(await UserApiFixture.SqlValue("SELECT EmbedUrl FROM Asset WHERE AssetId = @a", ("a", _api.ReportId)), (string)report["report"]["embedUrl"]);

        var dashboard = await Json(await Client.PostAsJsonAsync("/dashboards/generateEmbedToken", new { dashboardId = _api.DashboardId }));
        // The dashboard and dataset answers are the token itself, so TokenScope reads them
        // directly, while the report answer nests the token under embedToken.
        Assert.Equal(_api.DashboardId.ToString(), (string)TokenScope(dashboard)["dashboardId"]);
        var dataset = await Json(await Client.PostAsJsonAsync("/datasets/generateEmbedTokenForCreate", new { datasetId = _api.DatasetId }));
        // The token for creating a report lists its datasets in an array; the fixture's dataset is
        // expected first.
        Assert.Equal(_api.DatasetId.ToString(), (string)TokenScope(dataset)["datasets"][0]);

        // The user here belongs to one tenant, so the first element, holding reports, dashboards
        // and one token, is checked.
        var assets = (JsonArray)await Json(await Client.PostAsync("/assetsWithEmbedToken", null));
        Assert.Contains(assets[0]["reports"].AsArray().Select(r => (string)r["assetId"]), id => id == _api.ReportId.ToString());
        Assert.Contains(assets[0]["dashboards"].AsArray().Select(d => (string)d["id"]), id => id == _api.DashboardId.ToString());
        Assert.False(string.IsNullOrEmpty((string)assets[0]["embedToken"]["token"]));
    }

    [Fact]
    public async Task J08_A_report_is_exported_polled_and_downloaded_into_blob_storage_with_its_history()
    {
        // Exports one page as PDF with a filter on the Europe region, the role the fixture's
        // report is mapped with.
        var export = await Json(await Client.PostAsJsonAsync("/export", new { reportId = _api.ReportId, exportType = "PDF", isPaginated = false, pageName = "Overview", filter = "Sales/Region eq 'Europe'" }));
        var request = new { reportId = _api.ReportId, exportId = (string)export["id"] };
        // Download is tried before any status poll, so it is expected to fail with 500.
        await Json(await Client.PostAsJsonAsync("/downloadFile", request), HttpStatusCode.InternalServerError); // not ready yet

        JsonNode status = null;
        // Polls up to 20 times with no delay and stops at Succeeded; status is null before the
        // first poll, which the null-conditional read handles.
        for (var poll = 0; poll < 20 && (string)status?["status"] != "Succeeded"; poll++)
        {
            status = await Json(await Client.PostAsJsonAsync("/exportStatus", request));
        }
        Assert.Equal("Succeeded", (string)status["status"]);

        var download = await Client.PostAsJsonAsync("/downloadFile", request);
        var file = await download.Content.ReadAsByteArrayAsync();
        // The bytes decoded as text form the failure message, so an error body shows if the
        // download failed.
        Assert.True(download.IsSuccessStatusCode, System.Text.Encoding.UTF8.GetString(file));
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(file, 0, 4));

        var blobUrl = (string)await UserApiFixture.SqlValue("SELECT BlobUrl FROM ExportHistory WHERE ExportId = @e AND ExportResult = 'Downloaded'", ("e", request.exportId));
        // The file must have been stored in the exports container of the local development storage
        // account.
        Assert.StartsWith("https://127.0.0.1:10000/devstoreaccount1/exports/", blobUrl);
        // Exactly one Started row for this export, carrying its page name.
        Assert.Equal(1L, await UserApiFixture.SqlValue("SELECT COUNT(*) FROM ExportHistory WHERE ExportId = @e AND ExportResult = 'Started' AND PageName = 'Overview'", ("e", request.exportId)));

        // A second user owns a dataset; the fixture user's report built on it must still export
        // with 200.
        var (otherId, _) = await _api.SignIn($"other-{Guid.NewGuid():N}@contoso.test");
        var onOthersData = await _api.AddAsset("Report", new { name = "On others' data", datasetId = await _api.AddAsset("Dataset", new { name = "Others' data" }, otherId) });
        // Lower-case export type and no page name; Json asserts only the 200.
        await Json(await Client.PostAsJsonAsync("/export", new { reportId = onOthersData, exportType = "pdf" }));
    }

    [Fact]
    public async Task J09_Report_subscriptions_are_created_listed_updated_and_deleted()
    {
        var path = $"/reports/{_api.ReportId}/subscriptions";
        // The second subscriber has a leading space, which the listing must no longer show.
        var subscription = new
        {
            subscriptionName = "Weekly sales", subject = "Sales", content = "See attached", subscribers = new[] { "ann@contoso.test", " bob@contoso.test" },
            schedule = "0 8 * * 1", isActive = true, reportPageName = "Overview",
            startDateTime = DateTime.Today, endDateTime = DateTime.Today.AddMonths(3), timeZone = "(UTC) Coordinated Universal Time",
        };
        var created = await Json(await Client.PostAsJsonAsync(path, subscription), HttpStatusCode.Created);
        var id = (string)created["reportSubscriptionId"];

        var listed = ((JsonArray)await Json(await Client.GetAsync(path))).Single(s => (string)s["reportSubscriptionId"] == id);
        Assert.Equal(_api.Email, (string)listed["createdByUserEmail"]);
        Assert.Equal(["ann@contoso.test", "bob@contoso.test"], listed["subscribers"].AsArray().Select(s => (string)s));

        // The update sends only a name and isActive; the checks after it expect the schedule and
        // both subscribers to stay as they were.
        await Json(await Client.PutAsJsonAsync($"{path}/{id}", new { subscriptionName = "Monday sales", isActive = true }));
        var updated = ((JsonArray)await Json(await Client.GetAsync(path))).Single(s => (string)s["reportSubscriptionId"] == id);
        Assert.Equal("Monday sales", (string)updated["subscriptionName"]);
        Assert.Equal("0 8 * * 1", (string)updated["schedule"]);
        Assert.Equal(2, updated["subscribers"].AsArray().Count);
        // A new subscriber list replaces the old one, and its entries are stored trimmed.
        await Json(await Client.PutAsJsonAsync($"{path}/{id}", new { subscribers = new[] { " carol@contoso.test" }, isActive = true }));
        Assert.Equal("carol@contoso.test", (string)((JsonArray)await Json(await Client.GetAsync(path))).Single(s => (string)s["reportSubscriptionId"] == id)["subscribers"][0]);

        await Json(await Client.DeleteAsync($"{path}/{id}"));
        Assert.DoesNotContain(((JsonArray)await Json(await Client.GetAsync(path))).Select(s => (string)s["reportSubscriptionId"]), s => s == id);

        var undated = Guid.NewGuid();
        // A row inserted by SQL with empty start and end dates and no page must still appear in
        // the listing.
        await UserApiFixture.Sql("INSERT INTO ReportSubscription VALUES (@id, 'Undated', @r, NULL, '0 8 * * 1', 'ann@contoso.test', 's', 'c', @u, @e, 0, NULL, '', '', '(UTC) Coordinated Universal Time')",
            ("id", undated), ("r", _api.ReportId), ("u", _api.UserId), ("e", _api.Email));
        Assert.Contains(((JsonArray)await Json(await Client.GetAsync(path))).Select(s => (string)s["reportSubscriptionId"]), s => s == undated.ToString());
        // A host whose send-now URL points at port 1, where nothing is expected to listen, must
        // answer 500 with an errorMessage naming that address.
        await using var functionDown = _api.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(
            new Dictionary<string, string> { ["SendEmailNowFunctionURL"] = "http://127.0.0.1:1/api/SendEmailTrigger?code=" })));
        var client = functionDown.CreateClient();
        client.DefaultRequestHeaders.Authorization = Client.DefaultRequestHeaders.Authorization;
        Assert.Contains("127.0.0.1:1", (string)(await Json(await client.PostAsync($"/sendemail/{undated}", null), HttpStatusCode.InternalServerError))["errorMessage"]);
        // The undated row is removed through the API.
        await Json(await Client.DeleteAsync($"{path}/{undated}"));
    }

    [Fact]
    public async Task J10_Tenant_themes_are_listed_and_read()
    {
        var themeId = Guid.NewGuid();
        // The theme is stored as a JSON string; the read must return it parsed, so its dataColors
        // array can be indexed.
        await UserApiFixture.Sql("INSERT INTO Theme (ThemeId, Name, Object) VALUES (@id, 'Ocean', '{\"name\":\"Ocean\",\"dataColors\":[\"#005A9E\"]}'); INSERT INTO TenantTheme VALUES (@t, @id)",
            ("id", themeId), ("t", _api.TenantId));

        Assert.Contains(((JsonArray)await Json(await Client.GetAsync($"/tenants/{_api.TenantId}/themes"))).Select(t => (string)t["themeId"]), id => id == themeId.ToString());
        var theme = await Json(await Client.GetAsync($"/tenants/{_api.TenantId}/themes/{themeId}"));
        Assert.Equal("#005A9E", (string)theme["themeObject"]["dataColors"][0]);
    }

    [Fact]
    public async Task J11_The_user_profile_is_read_and_its_preferences_updated()
    {
        var user = await Json(await Client.GetAsync("/userDetail"));
        Assert.Contains(user["tenants"].AsArray().Select(t => (string)t["tenantId"]), id => id == _api.TenantId.ToString());
        // The fixture's tenant must already be the user's default tenant.
        Assert.Equal(_api.TenantId.ToString(), (string)user["preferences"]["defaultTenant"]);

        // The PATCH sends the tenant as default plus a theme entry with a null theme id; the
        // answer echoes the stored preferences.
        var preferences = await Json(await Client.PatchAsJsonAsync("/users/me/preferences", new { defaultTenant = _api.TenantId, theme = new[] { new { tenantId = _api.TenantId, themeId = (Guid?)null } } }));
        Assert.Equal(_api.TenantId.ToString(), (string)preferences["defaultTenant"]);
        Assert.Equal(_api.TenantId.ToString(), (string)preferences["theme"][0]["tenantId"]);
    }
}
