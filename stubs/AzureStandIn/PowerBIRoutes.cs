// Stand-in for the Power BI REST API (v1.0/myorg), the Power BI Dedicated ARM capacity routes, an XMLA role listing, and seed routes that play the part of uploads.
using System.Text.Json.Nodes;

namespace AzureStandIn
{
    public static class PowerBIRoutes
    {
        private static readonly string[] AccessRights = ["Admin", "Member", "Contributor", "Viewer", "None"];
        private static readonly string[] Formats = ["PDF", "PPTX", "PNG", "XLSX", "CSV"];

        public static void Map(WebApplication app)
        {
            var s = app.Services.GetRequiredService<PowerBIState>();
            var t = app.Services.GetRequiredService<Tokens>();
            var audience = app.Configuration["PowerBI:Audience"] ?? "https://analysis.windows.net/powerbi/api";

            // Authenticates (a token from this service for the Power BI resource), reads the body, resolves the profile, runs f under the lock.
            Task<IResult> Run(HttpContext ctx, Func<Caller, JsonObject, IResult> f) => Http.Guard(async () =>
            {
                var claims = t.FromRequest(ctx.Request, out var why);
                if (claims == null || !string.Equals(claims["aud"]?.ToString()?.TrimEnd('/'), audience, StringComparison.OrdinalIgnoreCase))
                {
                    ctx.Response.Headers.WWWAuthenticate = $"Bearer authorization_uri=\"{t.Authority(t.Policy, t.TenantId)}\"";
                    throw new ApiError(401, why == "token expired" ? "TokenExpired" : "PowerBINotAuthorizedException", why ?? $"The token's audience is not {audience}");
                }
                var body = ctx.Request.ContentLength > 0 || ctx.Request.Headers.TransferEncoding.Count > 0 ? await Http.Body(ctx.Request) : new JsonObject();
                Guid? profile = null;
                if (ctx.Request.Headers["X-PowerBI-Profile-Id"].ToString() is { Length: > 0 } h)
                    profile = Guid.TryParse(h, out var p) ? p : throw ApiError.Bad($"X-PowerBI-Profile-Id '{h}' is not a GUID");
                lock (s.Gate)
                {
                    var caller = new Caller(claims["oid"]?.ToString(), claims["email"]?.ToString() ?? claims["upn"]?.ToString(), claims["idtyp"]?.ToString() == "app", profile);
                    if (profile != null && !s.Profiles.Any(x => x.Id == profile && x.Owner == caller.ObjectId))
                        throw new ApiError(401, "PowerBINotAuthorizedException", $"Service principal profile '{profile}' not found for this service principal");
                    return f(caller, body);
                }
            });
            IResult Ok(object o = null) => o == null ? Results.Ok() : Results.Json(o);
            var api = app.MapGroup("/v1.0/myorg");
            const string Ctx = "https://localhost:5443/v1.0/myorg/$metadata#";

            // ---------------- profiles (service principal only) ----------------
            static void SpOnly(Caller c)
            {
                if (!c.IsApp) throw new ApiError(403, "PowerBINotAuthorizedException", "Profiles are for service principals");
                if (c.Profile != null) throw ApiError.Bad("Profile APIs cannot be called as a profile");
            }
            api.MapGet("profiles", (HttpContext ctx, CancellationToken _) => Run(ctx, (c, _) => { SpOnly(c); return Ok(PowerBIState.List(s.Profiles.Where(p => p.Owner == c.ObjectId).Select(PowerBIState.Json), Ctx + "profiles")); }));
            api.MapPost("profiles", (HttpContext ctx, CancellationToken _) => Run(ctx, (c, b) =>
            {
                SpOnly(c);
                var name = b.Str("displayName");
                if (string.IsNullOrWhiteSpace(name)) throw ApiError.Bad("displayName is required");
                if (s.Profiles.Any(p => p.Owner == c.ObjectId && p.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    throw new ApiError(409, "PowerBIEntityAlreadyExists", $"A profile named '{name}' already exists");
                var profile = new Profile { Id = Guid.NewGuid(), DisplayName = name, Owner = c.ObjectId };
                s.Profiles.Add(profile);
                return Results.Json(PowerBIState.Json(profile), statusCode: 201);
            }));
            Profile OwnProfile(Caller c, Guid id) => s.Profiles.FirstOrDefault(p => p.Id == id && p.Owner == c.ObjectId) ?? throw ApiError.NotFound("Profile", id);
            api.MapPut("profiles/{id:guid}", (HttpContext ctx, Guid id) => Run(ctx, (c, b) =>
            {
                SpOnly(c);
                var profile = OwnProfile(c, id);
                profile.DisplayName = b.Str("displayName") is { Length: > 0 } n ? n : throw ApiError.Bad("displayName is required");
                return Ok(PowerBIState.Json(profile));
            }));
            api.MapDelete("profiles/{id:guid}", (HttpContext ctx, Guid id) => Run(ctx, (c, _) =>
            {
                SpOnly(c);
                s.Profiles.Remove(OwnProfile(c, id));
                foreach (var w in s.Groups) w.Members.RemoveAll(m => m.ProfileId == id);
                return Ok();
            }));

            // ---------------- workspaces and members ----------------
            api.MapGet("groups", (HttpContext ctx, CancellationToken _) => Run(ctx, (c, _) => Ok(PowerBIState.List(s.Groups.Where(w => s.Sees(c, w)).Select(s.Json), Ctx + "groups"))));
            api.MapPost("groups", (HttpContext ctx, CancellationToken _) => Run(ctx, (c, b) => Ok(s.Json(s.AddGroup(b.Str("name"), c)))));
            api.MapPatch("groups/{g:guid}", (HttpContext ctx, Guid g) => Run(ctx, (c, b) =>
            {
                var w = s.Group(c, g);
                if (b.Str("name") is { } name && !name.Equals(w.Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(name)) throw ApiError.Bad("name must not be empty");
                    if (s.Groups.Any(x => x.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)))
                        throw new ApiError(409, "PowerBIEntityAlreadyExists", $"A workspace named '{name}' already exists");
                    w.Name = name.Trim();
                }
                return Ok();
            }));
            api.MapDelete("groups/{g:guid}", (HttpContext ctx, Guid g) => Run(ctx, (c, _) => { s.RemoveGroup(s.Group(c, g)); return Ok(); }));
            // The assignment takes effect within this call, with no pending state, whereas Power
            // BI assigns a capacity asynchronously and reports progress through a separate
            // capacity assignment status call.
            api.MapPost("groups/{g:guid}/AssignToCapacity", (HttpContext ctx, Guid g) => Run(ctx, (c, b) =>
            {
                var w = s.Group(c, g);
                var cap = b.GuidOf("capacityId") ?? throw ApiError.Bad("capacityId is required");
                if (cap != Guid.Empty && !s.Capacities.Any(x => x.Id == cap)) throw ApiError.NotFound("Capacity", cap);
                w.CapacityId = cap == Guid.Empty ? null : cap;
                return Ok();
            }));
            // Query options such as $top and $skip are not read, so the whole member list comes
            // back at once, unlike Power BI, which pages the list by them.
            api.MapGet("groups/{g:guid}/users", (HttpContext ctx, Guid g) => Run(ctx, (c, _) => Ok(PowerBIState.List(s.Group(c, g).Members.Select(s.Json), Ctx + "groupUsers"))));
            // Any caller with a valid token can read any workspace's members here; Power BI's
            // admin APIs require the caller to hold administrator rights.
            api.MapGet("admin/groups/{g:guid}/users", (HttpContext ctx, Guid g) => Run(ctx, (c, _) =>
                Ok(PowerBIState.List((s.Groups.FirstOrDefault(w => w.Id == g) ?? throw ApiError.NotFound("Workspace", g)).Members.Select(s.Json), Ctx + "groupUsers"))));
            api.MapPost("groups/{g:guid}/users", (HttpContext ctx, Guid g) => Run(ctx, (c, b) =>
            {
                var w = s.Group(c, g);
                var type = b.Str("principalType") ?? "User";
                var id = b.Str("identifier") ?? b.Str("emailAddress");
                if (string.IsNullOrWhiteSpace(id)) throw ApiError.Bad("identifier is required");
                var right = Right(b);
                if (w.Members.Any(m => m.Identifier.Equals(id, StringComparison.OrdinalIgnoreCase)))
                    throw new ApiError(400, "AddingAlreadyExistsGroupUserNotSupportedError", $"'{id}' is already a member of the workspace");
                var m = new Member { Identifier = id, PrincipalType = type, AccessRight = right };
                if (type.Equals("User", StringComparison.OrdinalIgnoreCase))
                {
                    m.PrincipalType = "User"; m.Email = b.Str("emailAddress") ?? id; m.DisplayName = m.Email;
                    m.GraphId = IdentityRoutes.NameGuid(m.Email).ToString();
                }
                else
                {
                    m.GraphId = id;
                    if (Guid.TryParse(id, out var pid) && s.Profiles.FirstOrDefault(p => p.Id == pid) is { } profile) { m.ProfileId = pid; m.DisplayName = profile.DisplayName; }
                    else m.DisplayName = app.Configuration.GetSection("Identity:Apps").GetChildren().FirstOrDefault(a => a["ObjectId"] == id)?["DisplayName"];
                }
                w.Members.Add(m);
                return Ok();
            }));
            api.MapPut("groups/{g:guid}/users", (HttpContext ctx, Guid g) => Run(ctx, (c, b) =>
            {
                var w = s.Group(c, g);
                var id = b.Str("identifier") ?? throw ApiError.Bad("identifier is required");
                var m = w.Members.FirstOrDefault(x => x.Identifier.Equals(id, StringComparison.OrdinalIgnoreCase)) ?? throw ApiError.NotFound("Workspace member", id);
                m.AccessRight = Right(b);
                return Ok();
            }));
            api.MapDelete("groups/{g:guid}/users/{user}", (HttpContext ctx, Guid g, string user) => Run(ctx, (c, _) =>
            {
                var w = s.Group(c, g);
                if (w.Members.RemoveAll(x => x.Identifier.Equals(user, StringComparison.OrdinalIgnoreCase)) == 0) throw ApiError.NotFound("Workspace member", user);
                return Ok();
            }));

            // ---------------- content ----------------
            api.MapGet("groups/{g:guid}/reports", (HttpContext ctx, Guid g) => Run(ctx, (c, _) =>
            { s.Group(c, g); return Ok(PowerBIState.List(s.Reports.Where(r => r.GroupId == g).Select(s.Json), Ctx + "reports")); }));
            api.MapGet("groups/{g:guid}/reports/{r:guid}", (HttpContext ctx, Guid g, Guid r) => Run(ctx, (c, _) => Ok(s.Json(s.Report(c, g, r)))));
            api.MapDelete("groups/{g:guid}/reports/{r:guid}", (HttpContext ctx, Guid g, Guid r) => Run(ctx, (c, _) => { s.Reports.Remove(s.Report(c, g, r)); return Ok(); }));
            api.MapGet("groups/{g:guid}/reports/{r:guid}/pages", (HttpContext ctx, Guid g, Guid r) => Run(ctx, (c, _) =>
                Ok(PowerBIState.List(s.Report(c, g, r).Pages.Select((p, i) => new { name = p.Name, displayName = p.DisplayName, order = i }), Ctx + "pages"))));
            api.MapPost("groups/{g:guid}/reports/{r:guid}/Clone", (HttpContext ctx, Guid g, Guid r) => Run(ctx, (c, b) =>
            {
                var source = s.Report(c, g, r);
                var name = b.Str("name") is { Length: > 0 } n ? n : throw ApiError.Bad("name is required");
                var target = b.GuidOf("targetWorkspaceId") is Guid tw && tw != Guid.Empty ? s.Group(c, tw).Id : g;
                var model = b.Str("targetModelId") is { Length: > 0 } mid ? (s.VisibleDataset(c, mid) ?? throw ApiError.NotFound("Dataset", mid)).Id : source.DatasetId;
                var copy = new PbiReport { Id = Guid.NewGuid(), GroupId = target, Name = name, DatasetId = model, ReportType = source.ReportType, Pages = source.Pages.ToList() };
                s.Reports.Add(copy);
                return Ok(s.Json(copy));
            }));
            api.MapGet("groups/{g:guid}/datasets", (HttpContext ctx, Guid g) => Run(ctx, (c, _) =>
            { s.Group(c, g); return Ok(PowerBIState.List(s.Datasets.Where(d => d.GroupId == g).Select(s.Json), Ctx + "datasets")); }));
            api.MapDelete("groups/{g:guid}/datasets/{d}", (HttpContext ctx, Guid g, string d) => Run(ctx, (c, _) =>
            {
                s.Group(c, g);
                var ds = s.Datasets.FirstOrDefault(x => x.GroupId == g && x.Id.Equals(d, StringComparison.OrdinalIgnoreCase)) ?? throw ApiError.NotFound("Dataset", d);
                s.Datasets.Remove(ds);
                s.Reports.RemoveAll(x => x.GroupId == g && x.DatasetId.Equals(ds.Id, StringComparison.OrdinalIgnoreCase));   // a dataset takes its reports with it
                return Ok();
            }));
            api.MapGet("groups/{g:guid}/dashboards", (HttpContext ctx, Guid g) => Run(ctx, (c, _) =>
            { s.Group(c, g); return Ok(PowerBIState.List(s.Dashboards.Where(d => d.GroupId == g).Select(s.Json), Ctx + "dashboards")); }));
            PbiDashboard Dash(Caller c, Guid g, Guid d) { s.Group(c, g); return s.Dashboards.FirstOrDefault(x => x.GroupId == g && x.Id == d) ?? throw ApiError.NotFound("Dashboard", d); }
            api.MapDelete("groups/{g:guid}/dashboards/{d:guid}", (HttpContext ctx, Guid g, Guid d) => Run(ctx, (c, _) => { s.Dashboards.Remove(Dash(c, g, d)); return Ok(); }));

            // ---------------- embed tokens ----------------
            IResult Token(EmbedTokenRecord e) => Ok(new { token = e.Token, tokenId = e.TokenId, expiration = e.Expiration });
            api.MapPost("groups/{g:guid}/reports/{r:guid}/GenerateToken", (HttpContext ctx, Guid g, Guid r) => Run(ctx, (c, b) =>
            {
                var report = s.Report(c, g, r);
                var ds = s.VisibleDataset(c, report.DatasetId);
                s.CheckIdentities(b, ds == null ? [] : [ds]);
                return Token(s.IssueEmbedToken("report", b, new { groupId = g, reportId = r, datasetId = report.DatasetId }));
            }));
            api.MapPost("groups/{g:guid}/dashboards/{d:guid}/GenerateToken", (HttpContext ctx, Guid g, Guid d) => Run(ctx, (c, b) =>
            { Dash(c, g, d); return Token(s.IssueEmbedToken("dashboard", b, new { groupId = g, dashboardId = d })); }));
            api.MapPost("GenerateToken", (HttpContext ctx, CancellationToken _) => Run(ctx, (c, b) =>
            {
                var reports = b.Arr("reports").OfType<JsonObject>().Select(x => x.GuidOf("id") ?? throw ApiError.Bad("report id missing")).ToList();
                foreach (var id in reports)
                    if (!s.Reports.Any(x => x.Id == id && s.Sees(c, s.Groups.First(w => w.Id == x.GroupId)))) throw ApiError.NotFound("Report", id);
                var datasets = b.Arr("datasets").OfType<JsonObject>().Select(x => x.Str("id")).Select(id => s.VisibleDataset(c, id) ?? throw ApiError.NotFound("Dataset", id)).ToList();
                var targets = b.Arr("targetWorkspaces").OfType<JsonObject>().Select(x => s.Group(c, x.GuidOf("id") ?? Guid.Empty).Id).ToList();
                if (reports.Count == 0 && datasets.Count == 0) throw ApiError.Bad("The request names no reports or datasets");
                s.CheckIdentities(b, datasets);
                return Token(s.IssueEmbedToken("multi", b, new { reports, datasets = datasets.Select(d => d.Id), targetWorkspaces = targets }));
            }));

            // ---------------- export to file ----------------
            api.MapPost("groups/{g:guid}/reports/{r:guid}/ExportTo", (HttpContext ctx, Guid g, Guid r) => Run(ctx, (c, b) =>
            {
                var report = s.Report(c, g, r);
                var format = b.Str("format")?.ToUpperInvariant();
                // Only these five formats are accepted, so IMAGE, DOCX, XML, MHTML and
                // ACCESSIBLEPDF, which Power BI accepts for paginated reports, are refused with
                // 400 here; PNG is also let through for paginated reports.
                if (!Formats.Contains(format)) throw ApiError.Bad($"Unsupported export format '{b.Str("format")}'");
                if (report.ReportType != "PaginatedReport" && format is not ("PDF" or "PPTX" or "PNG"))
                    throw ApiError.Bad($"Export to {format} is not supported for Power BI reports");
                var now = DateTime.UtcNow;
                var job = new ExportJob
                {
                    Id = Tokens.B64(Guid.NewGuid().ToByteArray()) + Tokens.B64(BitConverter.GetBytes(now.Ticks)), GroupId = g, ReportId = r, ReportName = report.Name,
                    Format = format, Request = b, Created = now, LastAction = now,
                };
                s.Exports[job.Id] = job;
                return Results.Json(s.Json(job), statusCode: 202);
            }));
            ExportJob Job(Caller c, Guid g, Guid r, string id)
            {
                s.Group(c, g);
                return s.Exports.TryGetValue(id, out var e) && e.GroupId == g && e.ReportId == r ? e : throw ApiError.NotFound("Export", id);
            }
            api.MapGet("groups/{g:guid}/reports/{r:guid}/exports/{id}", (HttpContext ctx, Guid g, Guid r, string id) => Run(ctx, (c, _) =>
            {
                var job = Job(c, g, r, id);
                s.Advance(job, s.Reports.FirstOrDefault(x => x.Id == r));
                return Results.Json(s.Json(job), statusCode: job.Status is "Succeeded" or "Failed" ? 200 : 202);
            }));
            api.MapGet("groups/{g:guid}/reports/{r:guid}/exports/{id}/file", (HttpContext ctx, Guid g, Guid r, string id) => Run(ctx, (c, _) =>
            {
                var job = Job(c, g, r, id);
                if (job.Status != "Succeeded") throw new ApiError(409, "ExportNotReady", $"Export '{id}' is {job.Status}");
                var type = job.Format switch { "PDF" => "application/pdf", "PNG" => "image/png", "CSV" => "text/csv", _ => "application/octet-stream" };
                return Results.File(job.File, type, job.ReportName + PowerBIState.Extension(job.Format));
            }));

            // ---------------- capacities ----------------
            api.MapGet("capacities", (HttpContext ctx, CancellationToken _) => Run(ctx, (c, _) => Ok(PowerBIState.List(s.Capacities.Select(PowerBIState.Json), Ctx + "capacities"))));

            // ARM (management plane) for the Azure.ResourceManager.PowerBIDedicated replacement: any token from this service; api-version required.
            Task<IResult> Arm(HttpContext ctx, Func<IResult> f) => Http.Guard(() =>
            {
                // Neither the audience nor any role assignment is checked, unlike Azure Resource
                // Manager, which requires a token issued for the management resource and a caller
                // with rights on the capacity.
                if (t.FromRequest(ctx.Request, out var why) == null)
                    throw new ApiError(401, "AuthenticationFailed", $"Authentication failed: {why}");
                if (string.IsNullOrEmpty(ctx.Request.Query["api-version"])) throw new ApiError(400, "MissingApiVersionParameter", "The api-version query parameter (?api-version=) is required for all requests.");
                lock (s.Gate) return f();
            });
            PbiCapacity ArmCap(string sub, string rg, string name) => s.Capacities.FirstOrDefault(x => Eq(x.Subscription, sub) && Eq(x.ResourceGroup, rg) && Eq(x.Name, name))
                ?? throw new ApiError(404, "ResourceNotFound", $"The Resource 'Microsoft.PowerBIDedicated/capacities/{name}' under resource group '{rg}' was not found.");
            const string Rp = "/subscriptions/{sub}/resourceGroups/{rg}/providers/Microsoft.PowerBIDedicated/capacities";
            app.MapGet(Rp, (HttpContext ctx, string sub, string rg) => Arm(ctx, () =>
                Ok(new { value = s.Capacities.Where(x => Eq(x.Subscription, sub) && Eq(x.ResourceGroup, rg)).Select(PowerBIState.ArmJson).ToList() })));
            app.MapPost(Rp + "/{name}/{action:regex(^(resume|suspend)$)}", (HttpContext ctx, string sub, string rg, string name, string action) => Arm(ctx, () =>
            {
                var cap = ArmCap(sub, rg, name);
                // The state jumps straight to Succeeded or Paused and the reply is 200 with the
                // capacity, with no Resuming or Pausing stage as in Power BI Dedicated, where the
                // action runs as a long-running operation.
                cap.ArmState = action.Equals("resume", StringComparison.OrdinalIgnoreCase) ? "Succeeded" : "Paused";
                return Ok(PowerBIState.ArmJson(cap));
            }));

            // XMLA endpoint stand-in for the Analysis Services replacement: RLS role names of a dataset, by workspace and dataset name.
            app.MapGet("/test/xmla/{workspace}/datasets/{dataset}/roles", (string workspace, string dataset) => Http.Guard(() =>
            {
                // No token is asked for on this route, unlike a real XMLA endpoint, which accepts
                // only an authenticated connection.
                lock (s.Gate)
                {
                    var w = s.Groups.FirstOrDefault(x => Eq(x.Name, workspace)) ?? throw ApiError.NotFound("Workspace", workspace);
                    var d = s.Datasets.FirstOrDefault(x => x.GroupId == w.Id && Eq(x.Name, dataset)) ?? throw ApiError.NotFound("Dataset", dataset);
                    return Ok(new { value = d.Roles.Select(r => new { name = r }).ToList() });
                }
            }));

            // ---------------- seed and inspection routes (what an upload / the portal would do) ----------------
            Task<IResult> Seed(HttpRequest req, Func<JsonObject, object> f) => Http.Guard(async () => { var b = await Http.Body(req); lock (s.Gate) return Results.Json(f(b), statusCode: 201); });
            Workspace AnyGroup(Guid g) => s.Groups.FirstOrDefault(w => w.Id == g) ?? throw ApiError.NotFound("Workspace", g);
            app.MapPost("/test/groups", (HttpRequest req) => Seed(req, b =>
            {
                var p = b.GuidOf("profileId");
                if (p != null && !s.Profiles.Any(x => x.Id == p)) throw ApiError.NotFound("Profile", p);
                return s.Json(s.AddGroup(b.Str("name"), p == null ? null : new Caller(null, null, true, p)));
            }));
            app.MapPost("/test/groups/{g:guid}/datasets", (HttpRequest req, Guid g) => Seed(req, b =>
            {
                AnyGroup(g);
                var d = new PbiDataset { Id = Guid.NewGuid().ToString(), GroupId = g, Name = b.Str("name") ?? throw ApiError.Bad("name is required"),
                    Roles = b.Arr("roles").Select(x => x.ToString()).ToList() };
                s.Datasets.Add(d);
                return s.Json(d);
            }));
            app.MapPost("/test/groups/{g:guid}/reports", (HttpRequest req, Guid g) => Seed(req, b =>
            {
                AnyGroup(g);
                var r = new PbiReport
                {
                    Id = Guid.NewGuid(), GroupId = g, Name = b.Str("name") ?? throw ApiError.Bad("name is required"),
                    DatasetId = b.Str("datasetId") ?? "", ReportType = b.Str("reportType") ?? "PowerBIReport",
                    Pages = b.Arr("pages").Select(p => (p.ToString(), p.ToString())).ToList(),
                };
                s.Reports.Add(r);
                return s.Json(r);
            }));
            app.MapPost("/test/groups/{g:guid}/dashboards", (HttpRequest req, Guid g) => Seed(req, b =>
            {
                AnyGroup(g);
                var d = new PbiDashboard { Id = Guid.NewGuid(), GroupId = g, DisplayName = b.Str("displayName") ?? throw ApiError.Bad("displayName is required") };
                s.Dashboards.Add(d);
                return s.Json(d);
            }));
            app.MapPost("/test/capacities", (HttpRequest req) => Seed(req, b => PowerBIState.Json(AddCapacity(s, b))));
            app.MapGet("/test/state", () =>
            {
                lock (s.Gate) return Results.Json(new
                {
                    profiles = s.Profiles.Select(p => new { p.Id, p.DisplayName, p.Owner }),
                    groups = s.Groups.Select(w => new { w.Id, w.Name, w.CapacityId, members = w.Members.Select(s.Json) }),
                    reports = s.Reports.Select(r => new { r.Id, r.GroupId, r.Name, r.DatasetId, r.ReportType, pages = r.Pages.Select(p => p.Name) }),
                    datasets = s.Datasets.Select(d => new { d.Id, d.GroupId, d.Name, d.Roles }), dashboards = s.Dashboards.Select(d => new { d.Id, d.GroupId, d.DisplayName }),
                });
            });
        }

        private static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static string Right(JsonObject b)
        {
            var right = b.Str("groupUserAccessRight") ?? throw ApiError.Bad("groupUserAccessRight is required");
            return AccessRights.FirstOrDefault(a => Eq(a, right)) ?? throw ApiError.Bad($"Unknown access right '{right}'");
        }

        private static PbiCapacity AddCapacity(PowerBIState s, JsonObject b)
        {
            var name = b.Str("name") ?? throw ApiError.Bad("name is required");
            if (s.Capacities.Any(x => Eq(x.Name, name))) throw new ApiError(409, "PowerBIEntityAlreadyExists", $"A capacity named '{name}' already exists");
            var c = new PbiCapacity
            {
                Id = Guid.NewGuid(), Name = name, DisplayName = name, Sku = b.Str("sku") ?? "A1", Region = b.Str("region") ?? "West Europe",
                ArmState = Eq(b.Str("state"), "Paused") ? "Paused" : "Succeeded", Subscription = "00000000-0000-0000-0000-0000000000e1", ResourceGroup = "bihub",
            };
            s.Capacities.Add(c);
            return c;
        }
    }
}
