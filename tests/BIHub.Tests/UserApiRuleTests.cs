/*
 * Drives the user API through the shared UserApiFixture by sending requests that break a rule and
 * checking the status code and, in some tests, a fragment of the response body. Refused does the
 * status check and hands the body back for those text checks. Several tests sign in a new address
 * on each call and give that user the Viewer role on a new report. The rest use the fixture's
 * owner client with its tenant, report, dataset and dashboard.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace BIHub.Tests;

/// <summary>The rules and error paths the user API's jobs rest on.</summary>
public class UserApiRuleTests : IClassFixture<UserApiFixture>
{
    private readonly UserApiFixture _api;

    public UserApiRuleTests(UserApiFixture api) => _api = api;

    private static async Task<string> Refused(HttpResponseMessage response, HttpStatusCode expected)
    {
        var body = await response.Content.ReadAsStringAsync();
        // Putting the status number and body in the failure message shows what the server actually
        // returned, not just two unequal enum values.
        Assert.True(expected == response.StatusCode, $"{(int)response.StatusCode}: {body}");
        return body;
    }

    /// <summary>A second user of the tenant who only views one other report.</summary>
    private async Task<HttpClient> Viewer()
    {
        // The N format gives 32 hex digits without hyphens, so every call signs in a distinct
        // user.
        var (viewerId, client) = await _api.SignIn($"viewer-{Guid.NewGuid():N}@contoso.test");
        // Gives the viewer a report of its own, so the refusals below concern the owner's assets
        // and not a user with no assets at all.
        await _api.AddAsset("Report", new { name = "Viewer's report", datasetId = _api.DatasetId }, viewerId, "Viewer");
        return client;
    }

    [Fact]
    public async Task A_bookmark_needs_a_name_and_a_state()
    {
        var path = $"/reports/{_api.ReportId}/bookmarks";
        // Each body leaves out one required field, and the error text must name exactly that
        // property.
        Assert.Contains("DisplayName", await Refused(await _api.Client.PostAsJsonAsync(path, new { bookmarkState = "s" }), HttpStatusCode.BadRequest));
        Assert.Contains("BookmarkState", await Refused(await _api.Client.PostAsJsonAsync(path, new { displayName = "n" }), HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task A_user_without_access_to_an_asset_is_refused()
    {
        var viewer = await Viewer();

        await Refused(await viewer.GetAsync($"/reports/{_api.ReportId}"), HttpStatusCode.Forbidden);
        var asOwner = new HttpRequestMessage(HttpMethod.Get, $"/reports/{_api.ReportId}");
        asOwner.Headers.Add("UserId", _api.UserId.ToString());
        // Sending the owner's id in a UserId header still gets 403, so that header does not change
        // who the caller is.
        await Refused(await viewer.SendAsync(asOwner), HttpStatusCode.Forbidden);
        await Refused(await viewer.GetAsync($"/dashboards/{_api.DashboardId}"), HttpStatusCode.Forbidden);
        await Refused(await viewer.PostAsJsonAsync("/reports/generateEmbedToken", new { reportId = _api.ReportId }), HttpStatusCode.Forbidden);
        await Refused(await viewer.PostAsJsonAsync("/datasets/generateEmbedTokenForCreate", new { datasetId = _api.DatasetId }), HttpStatusCode.Forbidden);
    }

    [Fact]
    public async Task A_viewer_can_neither_delete_nor_clone_nor_export()
    {
        var (viewerId, viewer) = await _api.SignIn($"viewer-{Guid.NewGuid():N}@contoso.test");
        var report = await _api.AddAsset("Report", new { name = "Shared report", datasetId = _api.DatasetId }, viewerId, "Viewer");

        // As a viewer, deleting is refused with 409, cloning by POST to the report path with 403,
        // and exporting with 405 and an "enough access" message.
        await Refused(await viewer.DeleteAsync($"/reports/{report}"), HttpStatusCode.Conflict);
        await Refused(await viewer.PostAsJsonAsync($"/reports/{report}", new { name = "copy" }), HttpStatusCode.Forbidden);
        Assert.Contains("enough access", await Refused(await viewer.PostAsJsonAsync("/export", new { reportId = report, exportType = "pdf" }), HttpStatusCode.MethodNotAllowed));
        // The Azure state still lists the report id, so the refused calls left the report in
        // place.
        Assert.Contains(report.ToString(), await UserApiFixture.Azure.GetStringAsync("/test/state"));
    }

    [Fact]
    public async Task An_export_needs_a_known_file_type()
    {
        // The same request with "pdf" passes this check elsewhere, so only the file type causes
        // this 400.
        await Refused(await _api.Client.PostAsJsonAsync("/export", new { reportId = _api.ReportId, exportType = "docx" }), HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task A_report_with_row_level_security_needs_the_users_role()
    {
        var report = await _api.AddAsset("Report", new { name = "Regional report", datasetId = _api.DatasetId }, rlsRole: "");
        // Setting the flag in SQL after creation makes the report require effective identity
        // roles, so the embed token request must fail with a message that names RLS.
        await UserApiFixture.Sql("UPDATE Asset SET IsEffectiveIdentityRolesRequired = 1 WHERE AssetId = @a", ("a", report));

        Assert.Contains("RLS", await Refused(await _api.Client.PostAsJsonAsync("/reports/generateEmbedToken", new { reportId = report }), HttpStatusCode.Forbidden));
    }

    [Fact]
    public async Task A_subscription_needs_a_valid_schedule_name_and_subscribers()
    {
        var path = $"/reports/{_api.ReportId}/subscriptions";
        // Every field is valid except the one each call changes, and the window runs from today to
        // seven days later.
        object Subscription(string schedule, string name, string[] subscribers) => new
        {
            subscriptionName = name, subject = "s", content = "c", subscribers, schedule, isActive = true,
            startDateTime = DateTime.Today, endDateTime = DateTime.Today.AddDays(7), timeZone = "(UTC) Coordinated Universal Time",
        };

        // "every monday" is not a cron expression like "0 8 * * 1".
        await Refused(await _api.Client.PostAsJsonAsync(path, Subscription("every monday", "n", new[] { "ann@contoso.test" })), HttpStatusCode.BadRequest);
        await Refused(await _api.Client.PostAsJsonAsync(path, Subscription("0 8 * * 1", "", new[] { "ann@contoso.test" })), HttpStatusCode.BadRequest);
        // One bad address among valid ones fails the whole request, and the body names it.
        Assert.Contains("not-an-email", await Refused(await _api.Client.PostAsJsonAsync(path, Subscription("0 8 * * 1", "n", new[] { "ann@contoso.test", "not-an-email" })), HttpStatusCode.BadRequest));
        // A PUT to an unknown subscription id is answered with 304.
        await Refused(await _api.Client.PutAsJsonAsync($"{path}/{Guid.NewGuid()}", Subscription("0 8 * * 1", "n", new[] { "ann@contoso.test" })), HttpStatusCode.NotModified);
    }

    [Fact]
    public async Task Preferences_accept_only_tenants_of_the_user()
    {
        // A tenant id the owner does not belong to gets 400, but a newly signed-in user asking for
        // the fixture's tenant gets 404.
        await Refused(await _api.Client.PatchAsJsonAsync("/users/me/preferences", new { defaultTenant = Guid.NewGuid() }), HttpStatusCode.BadRequest);
        var (_, stranger) = await _api.SignIn($"stranger-{Guid.NewGuid():N}@contoso.test");
        await Refused(await stranger.PatchAsJsonAsync("/users/me/preferences", new { defaultTenant = _api.TenantId }), HttpStatusCode.NotFound);
    }
}
