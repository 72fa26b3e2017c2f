extern alias admin;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json.Nodes;
using admin::TELTARO.BIHub.API.Admin.Controllers;
using admin::TELTARO.BIHub.API.Admin.Interface;
using admin::TELTARO.BIHub.API.Admin.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using static BIHub.Tests.UserApiFixture;

namespace BIHub.Tests;

/// <summary>The Admin API's DI container with the App Service settings the Azure libraries read from the environment
/// (as scripts/start-admin.sh exports them): ARM endpoint, managed identity for Blob storage.</summary>
public class AdminJobFactory : AdminApiFactory
{
    /// <summary>
    /// The static constructor runs before the first fixture instance exists, so these variables are
    /// set before the host is built; they are process-wide and hold for every test in the process.
    /// </summary>
    static AdminJobFactory()
    {
        Environment.SetEnvironmentVariable("AZURE_RESOURCE_MANAGER_ENDPOINT", AzureUrl + "/");
        Environment.SetEnvironmentVariable("IDENTITY_ENDPOINT", "http://127.0.0.1:5080/msi/token");
        Environment.SetEnvironmentVariable("IDENTITY_HEADER", "bihub-msi-secret");
    }
}

/// <summary>Admin jobs behind the licence check: the real controllers from the app's own container, with a signed-in
/// admin (objectidentifier claim) and the request telemetry; data in the database and the Power BI stand-in.</summary>
public class AdminJobTests(AdminJobFactory factory) : IClassFixture<AdminJobFactory>
{
    /// <summary>
    /// Each call gets its own DI scope, and that scope becomes the request's services, so scoped
    /// dependencies of the controller and anything it resolves later share one scope. Controllers
    /// are built directly with ActivatorUtilities, so no routing, filters or middleware run.
    /// </summary>
    public static T Controller<T>(WebApplicationFactory<TenantController> factory) where T : ControllerBase
    {
        var services = factory.Services.CreateScope().ServiceProvider;
        var http = new DefaultHttpContext { RequestServices = services };
        // A non-null authentication type makes the identity count as authenticated; the object id
        // is a new GUID on every call, so two controllers in one test act as different admins.
        http.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("http://schemas.microsoft.com/identity/claims/objectidentifier", Guid.NewGuid().ToString())], "Bearer"));
        // Controllers that read request telemetry from the HTTP context features find this
        // instance instead of none.
        http.Features.Set(new RequestTelemetry());
        var controller = ActivatorUtilities.CreateInstance<T>(services);
        controller.ControllerContext = new ControllerContext { HttpContext = http };
        return controller;
    }

    /// <summary>
    /// The result must be an ObjectResult: a bare value, or a result without a body, fails the
    /// assertion. A missing status code counts as 200. On a mismatch, the message shows the status
    /// and the body as JSON. A null body comes back as null, which the branding test relies on
    /// after a delete.
    /// </summary>
    public static T Ok<T>(ActionResult<T> result, int status = 200)
    {
        var o = Assert.IsAssignableFrom<ObjectResult>(result.Result);
        Assert.True(status == (o.StatusCode ?? 200), $"{o.StatusCode}: {JsonConvert.SerializeObject(o.Value)}");
        return (T)o.Value;
    }

    /// <summary>
    /// Same rule as Ok: only ObjectResult is accepted, and a null status code reads as 200.
    /// </summary>
    public static int Code<T>(ActionResult<T> result) => Assert.IsAssignableFrom<ObjectResult>(result.Result).StatusCode ?? 200;

    T C<T>() where T : ControllerBase => Controller<T>(factory);
    /// <summary>
    /// The prefix, a space and a 32-digit hex GUID, cut to the prefix length plus 13: "Tenant" (6)
    /// gives 19 characters, the prefix, a space and 12 hex digits.
    /// </summary>
    static string Name(string prefix) => $"{prefix} {Guid.NewGuid():N}"[..(prefix.Length + 13)];

    static async Task<Guid> DbTenant()
    {
        var id = Guid.NewGuid();
        await Sql("INSERT INTO Tenant (TenantId, TenantName, ServicePrincipalProfileId) VALUES (@t, @n, @p)", ("t", id), ("n", Name("Tenant")), ("p", Guid.NewGuid()));
        return id;
    }

    /// <summary>
    /// Defaults to a Report asset with a generated name; an explicit id lets a test match an asset
    /// that already exists elsewhere.
    /// </summary>
    static async Task<Guid> DbAsset(Guid tenantId, string type = "Report", Guid? id = null, string name = null)
    {
        var assetId = id ?? Guid.NewGuid();
        await Sql("INSERT INTO Asset (AssetId, TenantId, AssetType, AssetName) VALUES (@a, @t, @y, @n)", ("a", assetId), ("t", tenantId), ("y", type), ("n", name ?? Name(type)));
        return assetId;
    }

    static async Task<Guid> DbUser(Guid tenantId, string role = "Viewer")
    {
        var userId = Guid.NewGuid();
        // Two statements in one command. The second lists no columns, so its values fill
        // UserTenant in declared column order. If no role has that name, it inserts nothing and
        // the user is left without a tenant.
        await Sql("INSERT INTO Users (UserId) VALUES (@u); INSERT INTO UserTenant SELECT @u, @t, RoleId FROM Role WHERE RoleName = @r", ("u", userId), ("t", tenantId), ("r", role));
        return userId;
    }

    /// <summary>
    /// Unboxing the scalar throws if no role with that name exists.
    /// </summary>
    static async Task<Guid> RoleId(string name) => (Guid)(await SqlValue("SELECT RoleId FROM Role WHERE RoleName = @n", ("n", name)));

    /// <summary>A tenant as the portal makes one: a service-principal profile, its workspace, the tenant row.</summary>
    async Task<(Guid TenantId, Guid ProfileId, string Name)> PbiTenant()
    {
        var sp = await SpClient(factory);
        var name = Name("Tenant");
        var profileId = Guid.Parse((string)(await Post(sp, "v1.0/myorg/profiles", new { displayName = name }))["id"]);
        var tenantId = Guid.Parse((string)(await Post(UserApiFixture.Azure, "/test/groups", new { name, profileId }))["id"]);
        await Sql("INSERT INTO Tenant (TenantId, TenantName, ServicePrincipalProfileId) VALUES (@t, @n, @p)", ("t", tenantId), ("n", name), ("p", profileId));
        return (tenantId, profileId, name);
    }

    /// <summary>
    /// White background by default; tests pass another background to detect updates, or an invalid
    /// colour to provoke validation.
    /// </summary>
    static ThemeObject ThemeObject(string background = "#FFFFFF") => new()
    {
        Name = "Corporate", DataColors = ["#118DFF", "#12239E"], Background = background, Foreground = "#252423", TableAccent = "#118DFF",
        TextClasses = new TextClasses { Label = new() { Color = "#252423" }, Callout = new() { Color = "#252423" }, Title = new() { Color = "#252423" }, Header = new() { Color = "#252423" } }
    };

    [Fact]
    public async Task J02_PowerBI_capacities_are_listed_assigned_to_a_tenant_and_unassigned()
    {
        var capacity = await Post(UserApiFixture.Azure, "/test/capacities", new { name = Name("cap").Replace(" ", ""), sku = "A2", region = "North Europe" });
        var capacityId = Guid.Parse((string)capacity["id"]);
        var tenant = await PbiTenant();

        // Single on this capacity id, so capacities made by other tests do not matter.
        var listed = Ok(await C<CapacityController>().GetCapacities()).Single(c => c.CapacityId == capacityId);
        Assert.Equal(("A2", "North Europe"), (listed.Sku, listed.Region));
        Ok(await C<CapacityController>().AssignCapacity(tenant.TenantId, capacityId));
        Assert.Equal(capacityId, await SqlValue("SELECT CapacityId FROM Tenant WHERE TenantId = @t", ("t", tenant.TenantId)));
        Ok(await C<CapacityController>().RemoveCapacity(tenant.TenantId));
        // Unassigning stores NULL, which the scalar read gives as DBNull.Value; a plain null would
        // mean no row at all.
        Assert.Equal(DBNull.Value, await SqlValue("SELECT CapacityId FROM Tenant WHERE TenantId = @t", ("t", tenant.TenantId)));
    }

    [Fact]
    public async Task J03_Resource_group_capacities_are_listed_started_and_paused()
    {
        var name = Name("cap").Replace(" ", "");
        // Made in the Paused state; starting moves it to Succeeded and pausing back to Paused, as
        // the listings below check.
        await Post(UserApiFixture.Azure, "/test/capacities", new { name, sku = "A1", state = "Paused" });

        Assert.Contains(Ok(await C<CapacityController>().GetResourceGroupCapacities()), c => c.CapacityName == name && c.CapacityState == "Paused" && c.sku == "A1");
        Ok(await C<CapacityController>().StartCapacity(name));
        Assert.Contains(Ok(await C<CapacityController>().GetResourceGroupCapacities()), c => c.CapacityName == name && c.CapacityState == "Succeeded");
        Ok(await C<CapacityController>().PauseCapacity(name));
        Assert.Contains(Ok(await C<CapacityController>().GetResourceGroupCapacities()), c => c.CapacityName == name && c.CapacityState == "Paused");
    }

    [Fact]
    public async Task Starting_a_capacity_that_is_not_in_the_resource_group_gives_404()
    {
        // A capacity name with a random suffix exists nowhere in the resource group.
        Assert.Equal(404, Code(await C<CapacityController>().StartCapacity(Name("missing").Replace(" ", ""))));
    }

    [Fact]
    public async Task J05_Clean_up_removes_users_without_tenant_or_preferences()
    {
        var (idle, kept) = (Guid.NewGuid(), Guid.NewGuid());
        // One user has no tenant and no preference; the other has no tenant but an empty JSON
        // preference, which alone must keep it.
        await Sql("INSERT INTO Users (UserId) VALUES (@a); INSERT INTO Users (UserId, UserPreference) VALUES (@b, '{}')", ("a", idle), ("b", kept));

        Ok(await C<CleanUpController>().CleanUp());

        // COUNT comes back as a long, hence 0L and 1L.
        Assert.Equal(0L, await SqlValue("SELECT COUNT(*) FROM Users WHERE UserId = @a", ("a", idle)));
        Assert.Equal(1L, await SqlValue("SELECT COUNT(*) FROM Users WHERE UserId = @b", ("b", kept)));
    }

    [Fact]
    public async Task J06_Groups_are_created_listed_read_updated_and_deleted()
    {
        var tenantId = await DbTenant();
        var viewer = await RoleId("Viewer");

        // Create answers 201; the tenant is new, so the group list holds only this group.
        var group = Ok(await C<GroupController>().CreateGroup(tenantId, new GroupCreateRequest { DisplayName = "Sales", Description = "EMEA", RoleId = viewer }), 201);
        Assert.Equal((tenantId, viewer, "Sales"), (group.TenantId, group.RoleId.Value, group.DisplayName));
        Assert.Equal(group.GroupId, Ok(await C<GroupController>().GetGroups(tenantId)).Single().GroupId);
        // The update sends only a display name, and the description is kept, so omitted fields are
        // left unchanged.
        var updated = Ok(await C<GroupController>().UpdateGroup(tenantId, group.GroupId, new GroupUpdateRequest { DisplayName = "Sales EMEA" }));
        Assert.Equal(("Sales EMEA", "EMEA"), (updated.DisplayName, updated.Description));
        Assert.Equal("Sales EMEA", Ok(await C<GroupController>().GetGroup(tenantId, group.GroupId)).DisplayName);
        Ok(await C<GroupController>().DeleteGroup(group.GroupId));
        Assert.Equal(404, Code(await C<GroupController>().GetGroup(tenantId, group.GroupId)));
    }

    [Fact]
    public async Task J07_Users_of_the_tenant_are_added_to_a_group_listed_and_removed()
    {
        var tenantId = await DbTenant();
        // The member belongs to the tenant; the outsider belongs to a second tenant and must be
        // refused.
        var (member, outsider) = (await DbUser(tenantId), await DbUser(await DbTenant()));
        var group = Ok(await C<GroupController>().CreateGroup(tenantId, new GroupCreateRequest { DisplayName = "Finance" }), 201);

        // Mixed input gives PartialSuccess with one success, and the outsider is named among the
        // unsuccessful users.
        var added = Ok(await C<GroupController>().AddUsersToGroup(tenantId, group.GroupId, [member, outsider]));
        Assert.Equal((GroupAssignmentResponseErrorStatus.PartialSuccess, 1), (added.Status, added.SuccessCount));
        Assert.Equal([outsider], added.Error.UnsuccessfulUsers);
        Assert.Equal([member], Ok(await C<GroupController>().GetGroupUsers(group.GroupId)));
        Ok(await C<GroupController>().RemoveUsersFromGroup(group.GroupId, [member]));
        Assert.Empty(Ok(await C<GroupController>().GetGroupUsers(group.GroupId)));
    }

    [Fact]
    public async Task J08_Group_asset_access_is_granted_listed_changed_and_removed()
    {
        var tenantId = await DbTenant();
        var (report, foreign) = (await DbAsset(tenantId), await DbAsset(await DbTenant()));
        var (viewer, contributor) = (await RoleId("Viewer"), await RoleId("Contributor"));
        var group = Ok(await C<GroupController>().CreateGroup(tenantId, new GroupCreateRequest { DisplayName = "Audit" }), 201);

        // The report carries two RLS roles; the foreign asset belongs to another tenant and is
        // refused, so again one success.
        var added = Ok(await C<GroupController>().AddAssetsToGroup(tenantId, group.GroupId,
            [new AssetRoleType { AssetId = report, RoleId = viewer, RlsRole = ["Europe", "Asia"] }, new AssetRoleType { AssetId = foreign, RoleId = viewer }]));
        Assert.Equal((GroupAssignmentResponseErrorStatus.PartialSuccess, 1), (added.Status, added.SuccessCount));
        Assert.Equal([foreign], added.Error.UnsuccessfulAssets);
        var asset = Ok(await C<GroupController>().GetGroupAssets(group.GroupId)).Single();
        Assert.Equal((report, "Viewer", "Europe,Asia"), (asset.AssetId, asset.RoleName, string.Join(",", asset.RlsRole)));
        // The update replaces both the role and the whole RLS list, leaving only America.
        Ok(await C<GroupController>().UpdateAssetsFromGroup(tenantId, group.GroupId, report, contributor, ["America"]));
        asset = Ok(await C<GroupController>().GetGroupAssets(group.GroupId)).Single();
        Assert.Equal(("Contributor", "America"), (asset.RoleName, string.Join(",", asset.RlsRole)));
        Ok(await C<GroupController>().RemoveAssetsFromGroup(group.GroupId, [report]));
        Assert.Empty(Ok(await C<GroupController>().GetGroupAssets(group.GroupId)));
    }

    [Fact]
    public async Task J09_Roles_are_created_listed_updated_and_deleted()
    {
        var name = Name("Auditor");

        // Role creation answers 201; flags not sent come back false, and a new role is editable.
        var role = Ok(await C<RoleController>().AddRole(new RoleView { RoleName = name, CanView = true, CanExport = true }), 201);
        Assert.Equal((name, true, true, false, true), (role.RoleName, role.CanView, role.CanExport, role.CanEdit, role.IsEditable));
        Assert.Contains(Ok(await C<RoleController>().GetRoles()), r => r.RoleId == role.RoleId);
        // Edit replaces every flag: CanExport is not sent and reads false afterwards.
        var edited = Ok(await C<RoleController>().EditRole(new RoleView { RoleName = name + "+", CanView = true, CanEdit = true }, role.RoleId));
        Assert.Equal((role.RoleId, name + "+", true, false), (edited.RoleId, edited.RoleName, edited.CanEdit, edited.CanExport));
        Ok(await C<RoleController>().DeleteRole(role.RoleId));
        // The role is already gone, so a second delete gives 404.
        Assert.Equal(404, Code(await C<RoleController>().DeleteRole(role.RoleId)));
    }

    [Fact]
    public async Task A_role_name_that_exists_is_refused_with_409()
    {
        // Viewer is a seeded role that other tests also look up, so the name is always taken.
        Assert.Equal(409, Code(await C<RoleController>().AddRole(new RoleView { RoleName = "Viewer", CanView = true })));
    }

    [Fact]
    public async Task J10_Themes_are_created_listed_read_updated_duplicated_and_deleted()
    {
        var name = Name("Theme");
        // Create answers 200, the default that Ok expects.
        var theme = Ok(await C<ThemeController>().CreateTheme(new ThemeRequestBody { ThemeName = name, ThemeObject = ThemeObject() }));
        Assert.Equal((name, "#FFFFFF"), (theme.ThemeName, theme.ThemeObject.Background));

        Assert.Contains(Ok(await C<ThemeController>().GetThemes()), t => t.ThemeId == theme.ThemeId);
        var updated = Ok(await C<ThemeController>().UpdateTheme(new ThemeUpdateRequestBody { ThemeObject = ThemeObject("#000000") }, theme.ThemeId));
        Assert.Equal((name, "#000000"), (updated.ThemeName, updated.ThemeObject.Background));
        // Guid.Empty as tenant id reads the theme without tenant scoping.
        Assert.Equal("#000000", Ok(await C<ThemeController>().GetTheme(Guid.Empty, theme.ThemeId)).ThemeObject.Background);
        // The copy keeps the updated content under a new id and the given name.
        var copy = Ok(await C<ThemeController>().DuplicateTheme(theme.ThemeId, name + " copy"));
        Assert.Equal((name + " copy", "#000000"), (copy.ThemeName, copy.ThemeObject.Background));
        Assert.NotEqual(theme.ThemeId, copy.ThemeId);
        Ok(await C<ThemeController>().DeleteTheme(theme.ThemeId));
        Assert.Equal(404, Code(await C<ThemeController>().GetTheme(Guid.Empty, theme.ThemeId)));
    }

    [Fact]
    public async Task A_theme_with_an_invalid_hex_colour_is_refused_with_400()
    {
        var name = Name("Theme");
        // A colour name instead of a hex value gives 400, and the count shows no row was written.
        Assert.Equal(400, Code(await C<ThemeController>().CreateTheme(new ThemeRequestBody { ThemeName = name, ThemeObject = ThemeObject("white") })));
        Assert.Equal(0L, await SqlValue("SELECT COUNT(*) FROM Theme WHERE Name = @n", ("n", name)));
    }

    [Fact]
    public async Task J11_Themes_are_assigned_to_a_tenant_made_its_default_and_unassigned()
    {
        var (tenantId, capacityId) = (await DbTenant(), Guid.NewGuid());
        // The capacity is set straight in the table, so the test can check that setting the
        // default theme leaves it untouched.
        await Sql("UPDATE Tenant SET CapacityId = @c WHERE TenantId = @t", ("c", capacityId), ("t", tenantId));
        var (a, b) = (Ok(await C<ThemeController>().CreateTheme(new ThemeRequestBody { ThemeName = Name("Theme"), ThemeObject = ThemeObject() })),
                      Ok(await C<ThemeController>().CreateTheme(new ThemeRequestBody { ThemeName = Name("Theme"), ThemeObject = ThemeObject() })));

        // Both themes are assigned, so the tenant-scoped list holds exactly two.
        Ok(await C<ThemeController>().AssignTheme(tenantId, [a.ThemeId, b.ThemeId]));
        Assert.Equal(2, Ok(await C<ThemeController>().GetThemes(tenantId)).Count);
        var tenant = Ok(await C<TenantController>().UpdateTenantTheme(tenantId, a.ThemeId));
        Assert.Equal((a.ThemeId, capacityId), (tenant.DefaultThemeId, tenant.CapacityId));
        Ok(await C<ThemeController>().UnassignTheme(tenantId, [a.ThemeId]));
        Assert.Equal([b.ThemeId], Ok(await C<ThemeController>().GetThemes(tenantId)).Select(t => t.ThemeId));
        // Once unassigned, the theme is not found in the tenant's scope, even though it still
        // exists.
        Assert.Equal(404, Code(await C<ThemeController>().GetTheme(tenantId, a.ThemeId)));
    }

    [Fact]
    public async Task J12_A_front_end_trace_is_logged()
    {
        var (traceId, userId) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        // The call is not awaited and returns its result at once; the 201 is checked before the
        // row exists.
        var result = C<TraceController>().LogTrace(new TraceLog { TraceEvent = "PageView", TraceMessage = "Report opened", TraceId = traceId, ParentId = "page-1", RequestBody = new Dictionary<string, string> { ["page"] = "Overview" }, authUserId = userId });

        Assert.Equal(201, Code(result));
        object row; // the service writes without waiting
        // Polls up to 50 times, 100 ms apart (about 5 s). null means no row yet. CONCAT_WS skips
        // NULL values, so a missing column would shift the later fields in the joined string.
        for (var tries = 0; (row = await SqlValue("SELECT CONCAT_WS('|', TraceEvent, TraceMessage, ParentId, RequestBody, AuthUserId) FROM ActivityLog WHERE TraceId = @t", ("t", traceId))) == null && tries < 50; tries++)
            await Task.Delay(100);
        // The dictionary is stored as its JSON text.
        Assert.Equal($"PageView|Report opened|page-1|{{\"page\":\"Overview\"}}|{userId}", row);
    }

    [Fact]
    public async Task J13_J14_Users_are_provisioned_with_asset_roles_listed_read_and_deleted()
    {
        var tenantId = await DbTenant();
        var (report, dataset, viewer) = (await DbAsset(tenantId), await DbAsset(tenantId, "Dataset"), await RoleId("Viewer"));
        var userId = Guid.NewGuid();

        // The user does not exist beforehand; one asset has an RLS role and the other an empty
        // list, and creation answers 201.
        Ok(await C<UserController>().CreateUserTenantRoles(new UserMappingView { UserId = userId, TenantId = tenantId,
            Asset = [new RlsAssetView { AssetId = report, RoleId = viewer, RlsRole = ["Europe"] }, new RlsAssetView { AssetId = dataset, RoleId = viewer, RlsRole = [] }] }), 201);

        var user = Assert.IsType<UserDetailView>((object)Ok(await C<UserController>().GetUser(userId, IncludeProps.roles)));
        var tenant = Assert.Single(user.Tenants);
        Assert.Equal(tenantId, tenant.TenantId);
        // Both lists are sorted, because the order of assets in the answer is not fixed.
        Assert.Equal(new Guid?[] { dataset, report }.Order(), tenant.Assets.Select(a => a.AssetId).Order());
        // The tenant is new and has one user, so the total is 1.
        var listed = Ok(await C<UserController>().GetUsers(0, 0, tenantId, Guid.Empty, Guid.Empty));
        Assert.Equal(1, listed.TotalCount);
        // This overload's result is unwrapped by hand: an OkObjectResult holding UserDetails.
        Assert.Single(Assert.IsType<UserDetails>(Assert.IsType<OkObjectResult>((await C<TenantController>().GetUsers(0, 0, tenantId)).Result).Value).UserList);
        Ok(await C<UserController>().DeleteUser(userId));
        // After deletion the user read gives 404.
        Assert.Equal(404, Code(await C<UserController>().GetUser(userId)));
    }

    [Fact]
    public async Task A_user_given_an_asset_of_another_tenant_is_refused_with_400()
    {
        // The user id is new and the asset belongs to another tenant.
        var (tenantId, userId) = (await DbTenant(), Guid.NewGuid());
        var foreign = await DbAsset(await DbTenant());

        var result = await C<UserController>().CreateUserTenantRoles(new UserMappingView { UserId = userId, TenantId = tenantId,
            Asset = [new RlsAssetView { AssetId = foreign, RoleId = await RoleId("Viewer"), RlsRole = [] }] });

        // Unlike the group calls, which partly succeed, the whole request is refused: 400 and no
        // mapping rows for the user.
        Assert.Equal(400, Code(result));
        Assert.Equal(0L, await SqlValue("SELECT COUNT(*) FROM UserRoleMapping WHERE UserId = @u", ("u", userId)));
    }

    [Fact]
    public async Task J15_J16_Asset_roles_are_assigned_with_a_dynamic_dataset_id_and_revoked()
    {
        var tenantId = await DbTenant();
        var (report, other, viewer) = (await DbAsset(tenantId), await DbAsset(tenantId), await RoleId("Viewer"));
        var (userId, dynamicDataset) = (await DbUser(tenantId), Guid.NewGuid());

        // Two assets are assigned at once; the call answers 201.
        Ok(await C<UserController>().AssignRoleTenant(userId, tenantId, [new RlsAssetView { AssetId = report, RoleId = viewer, RlsRole = [] },
            new RlsAssetView { AssetId = other, RoleId = viewer, RlsRole = ["Asia"] }]), 201);
        // The dynamic dataset id is stored on the report's row only.
        var updated = Ok(await C<UserController>().UpdateDynamicDatasetIdForAsset(new AssetUpdateRequestBody { AssetId = report, DynamicDatasetId = dynamicDataset }, userId));
        Assert.Equal(dynamicDataset, await SqlValue("SELECT DynamicDatasetId FROM UserRoleMapping WHERE UserId = @u AND AssetId = @a", ("u", userId), ("a", report)));
        Ok(await C<UserController>().DeleteDynamicDatasetIdForAsset(report, userId));
        // Deleting it sets the column to NULL, read here as DBNull.Value.
        Assert.Equal(DBNull.Value, await SqlValue("SELECT DynamicDatasetId FROM UserRoleMapping WHERE UserId = @u AND AssetId = @a", ("u", userId), ("a", report)));
        Ok(await C<UserController>().DepriveRoleTenant(userId, tenantId, [new AssetView { AssetId = report, RoleId = viewer }]));
        // Only the report is revoked, so the single remaining mapping row is the other asset.
        Assert.Equal(other, await SqlValue("SELECT AssetId FROM UserRoleMapping WHERE UserId = @u", ("u", userId)));
        // Assigning an asset the user already holds gives 400.
        Assert.Equal(400, Code(await C<UserController>().AssignRoleTenant(userId, tenantId, [new RlsAssetView { AssetId = other, RoleId = viewer, RlsRole = ["Asia"] }])));
    }

    [Fact]
    public async Task J17_Workspace_members_are_added_listed_updated_and_removed()
    {
        var tenant = await PbiTenant();
        // A unique address per run, so members added in earlier runs do not match.
        var email = $"member-{Guid.NewGuid():N}@contoso.test";

        Ok(await C<WorkspaceController>().CreateWorkspacePbiUser(tenant.TenantId, new WorkspaceRoleAssignmentModel { UserIdentifier = email, GroupUserAccessRight = GroupUserAccessRightEnum.Viewer, PrincipalType = PrincipalTypeEnum.User }));
        // The member is added as Viewer and then changed to Contributor, which the listing must
        // show.
        Ok(await C<WorkspaceController>().UpdatePbiUser(tenant.TenantId, new WorkspaceRoleAssignmentModel { UserIdentifier = email, GroupUserAccessRight = GroupUserAccessRightEnum.Contributor, PrincipalType = PrincipalTypeEnum.User }));
        var member = Ok(await C<WorkspaceController>().GetWorkspacePbiUser(tenant.TenantId)).Value.Single(u => u.Identifier == email);
        Assert.Equal("Contributor", member.GroupUserAccessRight.ToString());
        Ok(await C<WorkspaceController>().DeleteWorkspacePbiUser(tenant.TenantId, email));
        // After removal, the address is absent from the member list.
        Assert.DoesNotContain(Ok(await C<WorkspaceController>().GetWorkspacePbiUser(tenant.TenantId)).Value, u => u.Identifier == email);
    }

    [Theory]
    [InlineData("http://127.0.0.1:9/", 500)]              // nothing listens: the request error has no status code
    [InlineData("https://localhost:5443/missing/", 404)]  // an answer without a JSON error body
    public async Task A_PowerBI_call_that_fails_without_a_status_or_an_error_body_answers_an_error_status(string powerBIUrl, int status)
    {
        var tenantId = await DbTenant();
        // A separate host whose in-memory setting overrides PowerBIUrl; the static environment
        // variables still apply to it.
        var broken = factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string> { ["PowerBIUrl"] = powerBIUrl })));

        Assert.Equal(status, Code(await Controller<WorkspaceController>(broken).GetWorkspacePbiUser(tenantId)));
    }

    static async Task<HttpClient> SpClient(AdminApiFactory factory)
    {
        // The token comes from the app's own token manager, so direct Power BI calls act as the
        // same service principal as the app.
        var sp = new HttpClient { BaseAddress = new Uri(AzureUrl) };
        sp.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await factory.Services.CreateScope().ServiceProvider.GetRequiredService<ITokenManager>().GetAccessToken());
        return sp;
    }

    [Fact]
    public async Task J04_Capacity_ids_are_synced_from_PowerBI_for_all_tenants_and_for_one()
    {
        var capacityId = Guid.Parse((string)(await Post(UserApiFixture.Azure, "/test/capacities", new { name = Name("cap").Replace(" ", "") }))["id"]);
        // Two tenants with workspaces; the database records no capacity for either.
        var (one, all) = (await PbiTenant(), await PbiTenant());
        var sp = await SpClient(factory);
        // Assigned only inside Power BI, so the database learns of it only through a sync.
        foreach (var t in new[] { one, all })
            (await sp.PostAsJsonAsync($"v1.0/myorg/groups/{t.TenantId}/AssignToCapacity", new { capacityId })).EnsureSuccessStatusCode();

        // The single-tenant sync updates only that tenant; the other keeps NULL until the sync
        // over all tenants.
        Ok(await C<CapacityController>().RefreshCapacity(one.TenantId));
        Assert.Equal(capacityId, await SqlValue("SELECT CapacityId FROM Tenant WHERE TenantId = @t", ("t", one.TenantId)));
        Assert.Equal(DBNull.Value, await SqlValue("SELECT CapacityId FROM Tenant WHERE TenantId = @t", ("t", all.TenantId)));
        Ok(await C<CapacityController>().RefreshCapacities());
        Assert.Equal(capacityId, await SqlValue("SELECT CapacityId FROM Tenant WHERE TenantId = @t", ("t", all.TenantId)));
    }

    [Fact]
    public async Task A_workspace_taken_off_its_capacity_in_PowerBI_has_its_capacity_cleared_by_the_sync()
    {
        var tenant = await PbiTenant();
        // The database claims a random capacity, while the workspace in Power BI has none.
        await Sql("UPDATE Tenant SET CapacityId = @c WHERE TenantId = @t", ("c", Guid.NewGuid()), ("t", tenant.TenantId));

        Ok(await C<CapacityController>().RefreshCapacity(tenant.TenantId));

        Assert.Equal(DBNull.Value, await SqlValue("SELECT CapacityId FROM Tenant WHERE TenantId = @t", ("t", tenant.TenantId)));
    }

    [Fact]
    public async Task J18_Tenants_are_created_listed_read_renamed_and_deleted()
    {
        var name = Name("Tenant");
        // Creation answers 201 and also yields a service principal profile id, which the
        // single-tenant read must return.
        var tenant = Ok(await C<TenantController>().CreateTenant(name), 201);
        Assert.Equal(name, tenant.TenantName);
        Assert.Contains(Ok(await C<TenantController>().GetTenant()), t => t.TenantId == tenant.TenantId);
        Assert.Equal(tenant.ServicePrincipalProfileId, Ok(await C<TenantController>().GetTenant(tenant.TenantId)).ServicePrincipalProfileId);

        // A new name is free, with no reason given; the tenant's current name is reported as not
        // available.
        var free = Ok(await C<TenantController>().TenantUpdateNameAvailability(tenant.TenantId, name + "b"));
        Assert.Equal((true, AvailabilityReasonType.None), (free.NameAvailable, free.Reason));
        Assert.False(Ok(await C<TenantController>().TenantNameAvailability(tenant.TenantId, name)).NameAvailable);
        Assert.Equal(name + "b", Ok(await C<TenantController>().UpdateTenant(tenant.TenantId, name + "b")).TenantName);
        var state = await (await UserApiFixture.Azure.GetAsync("/test/state")).Content.ReadAsStringAsync();
        Assert.Contains($"\"{name}b\"", state);

        Ok(await C<TenantController>().DeleteTenant(tenant.TenantId));
        // After deletion the tenant read gives 404.
        Assert.Equal(404, Code(await C<TenantController>().GetTenant(tenant.TenantId)));
    }

    [Fact]
    public async Task A_tenant_name_that_exists_is_refused_with_409()
    {
        var tenantId = await DbTenant();
        // The name of an existing tenant is read back, so creation with it must clash.
        var name = (string)await SqlValue("SELECT TenantName FROM Tenant WHERE TenantId = @t", ("t", tenantId));

        Assert.Equal(409, Code(await C<TenantController>().CreateTenant(name)));
    }

    [Fact]
    public async Task J19_An_existing_workspace_is_onboarded_with_its_users()
    {
        var sp = await SpClient(factory);
        var name = Name("Workspace");
        // The workspace is made only in Power BI, with one Member user, so it is a candidate for
        // onboarding.
        var workspaceId = Guid.Parse((string)(await Post(sp, "v1.0/myorg/groups", new { name }))["id"]);
        var email = $"analyst-{Guid.NewGuid():N}@contoso.test";
        (await sp.PostAsJsonAsync($"v1.0/myorg/groups/{workspaceId}/users", new { emailAddress = email, groupUserAccessRight = "Member", principalType = "User" })).EnsureSuccessStatusCode();

        // The candidate's id is the workspace id, and its user count is 1.
        var candidate = Ok(await C<TenantController>().GetTenantsAvailableForOnboard()).Single(t => t.TenantId == workspaceId);
        Assert.Equal((name, 1), (candidate.TenantName, candidate.UserCount));
        Assert.Equal(1, Ok(await C<TenantController>().GetUserToOnboardDetails(workspaceId)).NewUsers);
        var onboarded = Ok(await C<TenantController>().OnboardExistingTenant(name, workspaceId, OnboardUser.enabled));
        Assert.Equal((workspaceId, 1), (onboarded.OnboardedTenant.TenantId, onboarded.SuccessUserCount));
        // The onboarded Member user is stored in the tenant with the Contributor role.
        Assert.Equal("Contributor", await SqlValue("SELECT r.RoleName FROM UserTenant ut JOIN Role r ON r.RoleId = ut.RoleId WHERE ut.TenantId = @t", ("t", workspaceId)));
        var details = Ok(await C<TenantController>().GetUserToOnboardDetails(workspaceId));
        // After onboarding, that user counts as existing, and the overload with the workspace only
        // reports none left.
        Assert.Equal((1, 0), (details.ExistingUsers, details.NewUsers));
        Assert.Equal(0, Ok(await C<TenantController>().OnboardExistingTenant(workspaceId)).UnOnboardedUser.Count);
    }

    [Fact]
    public async Task J20_J21_Tenant_assets_are_refreshed_from_PowerBI_read_and_bound()
    {
        var tenant = await PbiTenant();
        // The dataset carries two RLS roles and the report one page; the dashboard makes the third
        // asset kind.
        var dataset = await Post(UserApiFixture.Azure, $"/test/groups/{tenant.TenantId}/datasets", new { name = "Sales", roles = new[] { "Europe", "Asia" } });
        var datasetId = Guid.Parse((string)dataset["id"]);
        var reportId = Guid.Parse((string)(await Post(UserApiFixture.Azure, $"/test/groups/{tenant.TenantId}/reports", new { name = "Sales report", datasetId, pages = new[] { "Overview" } }))["id"]);
        await Post(UserApiFixture.Azure, $"/test/groups/{tenant.TenantId}/dashboards", new { displayName = "Board" });

        Ok(await C<TenantController>().RefreshAssets(tenant.TenantId));
        // The assets are serialised and reparsed, so properties are read by their JSON names
        // without the model types.
        var assets = JsonNode.Parse(JsonConvert.SerializeObject(Ok(await C<TenantController>().GetAssets(tenant.TenantId))));
        var report = assets["Reports"].AsArray().Single();
        Assert.Equal(("Sales report", "Overview", "Europe,Asia"), ((string)report["Name"], (string)report["Pages"][0]["name"], string.Join(",", report["DatasetDetails"]["Roles"].AsArray().Select(r => (string)r))));
        Assert.Equal(("Board", "Sales", true), ((string)assets["Dashboards"][0]["Name"], (string)assets["Datasets"][0]["Name"], (bool)assets["Datasets"][0]["IsEffectiveIdentityRequired"]));

        // Binding stores the report's dataset; both the single read and the tenant-wide list must
        // show it.
        Ok(await C<TenantController>().BindDataset(tenant.TenantId, reportId, datasetId));
        Assert.Equal(datasetId, Ok(await C<TenantController>().GetBindDataset(tenant.TenantId, reportId)).DatasetId);
        Assert.Equal(reportId, Ok(await C<TenantController>().GetBindDatasets(tenant.TenantId)).Single().ReportId);
    }

    [Fact]
    public async Task J22_Tenant_level_access_is_assigned_listed_updated_and_revoked()
    {
        // The user id exists in no table.
        var (tenantId, userId) = (await DbTenant(), Guid.NewGuid());

        // Assignment answers 201 with the role name.
        Assert.Equal("Owner", Ok(await C<TenantController>().AssignTenantLevelAccess(tenantId, userId, DefaultRoles.Owner), 201).Role);
        Assert.Equal(await RoleId("Owner"), Ok(await C<TenantController>().GetTenantLevelUsers(tenantId)).Single().RoleId);
        Ok(await C<TenantController>().UpdateTenantLevelAccess(tenantId, userId, DefaultRoles.Contributor));
        // After the change, the user is listed under Contributor and no longer under Owner.
        Assert.Single(Ok(await C<TenantController>().GetTenantLevelUsers(tenantId, Roles.Contributor)));
        Assert.Empty(Ok(await C<TenantController>().GetTenantLevelUsers(tenantId, Roles.Owner)));
        Ok(await C<TenantController>().RevokeTenantLevelAccess(tenantId, userId));
        // Revoking leaves the tenant with no tenant-level users.
        Assert.Empty(Ok(await C<TenantController>().GetTenantLevelUsers(tenantId)));
    }

    [Fact]
    public async Task J23_Service_principal_profiles_and_their_workspaces_are_listed_and_a_profile_deleted()
    {
        var tenant = await PbiTenant();

        Assert.Contains(Ok(await C<TenantController>().GetAllServicePrincipleProfileId()).Value, p => p.Id == tenant.ProfileId);
        // The profile's only workspace is the one PbiTenant made, whose id is the tenant id.
        Assert.Equal(tenant.TenantId, Ok(await C<TenantController>().GetWorkspaceForMissingDataInDB(tenant.ProfileId)).Value.Single().Id);
        Ok(await C<TenantController>().DeleteServicePrincipleProfileId(tenant.ProfileId));
        // After deletion, the profile is absent from the list.
        Assert.DoesNotContain(Ok(await C<TenantController>().GetAllServicePrincipleProfileId()).Value, p => p.Id == tenant.ProfileId);
    }
}
