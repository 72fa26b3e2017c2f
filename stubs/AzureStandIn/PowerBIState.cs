// Stand-in for the Power BI service's data (and Power BI Dedicated capacities): in-memory workspaces, profiles, members, content, capacities, export jobs; embed tokens computed from their requests.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AzureStandIn
{
    public sealed class Profile { public Guid Id; public string DisplayName, Owner; }
    public sealed class Member { public string Identifier, PrincipalType, AccessRight, Email, DisplayName, GraphId; public Guid? ProfileId; }
    public sealed class Workspace { public Guid Id; public string Name; public Guid? CapacityId; public List<Member> Members = new(); }
    public sealed class PbiReport { public Guid Id, GroupId; public string Name, DatasetId, ReportType; public List<(string Name, string DisplayName)> Pages = new(); }
    public sealed class PbiDataset { public string Id, Name; public Guid GroupId; public List<string> Roles = new(); }
    public sealed class PbiDashboard { public Guid Id, GroupId; public string DisplayName; }
    /// <summary>Both a Power BI capacity and an ARM Microsoft.PowerBIDedicated/capacities resource. ArmState: Succeeded (running) or Paused.</summary>
    public sealed class PbiCapacity { public Guid Id; public string Name, DisplayName, Sku, Region, ArmState = "Succeeded", Subscription, ResourceGroup; }
    public sealed class ExportJob
    {
        public string Id, ReportName, Format, Status = "NotStarted", Error; public Guid GroupId, ReportId; public int Polls, Percent;
        public DateTime Created, LastAction; public JsonObject Request; public byte[] File;
    }
    public sealed class EmbedTokenRecord { public Guid TokenId; public DateTime Expiration; public string Token; }

    /// <summary>Who calls: the token's object id, whether it is an app, and the profile from X-PowerBI-Profile-Id.</summary>
    public sealed record Caller(string ObjectId, string Email, bool IsApp, Guid? Profile);

    /// <summary>All Power BI data behind one lock (handlers are short and synchronous).</summary>
    public sealed class PowerBIState(IConfiguration config)
    {
        public readonly object Gate = new();
        public readonly List<Profile> Profiles = new();
        public readonly List<Workspace> Groups = new();
        public readonly List<PbiReport> Reports = new();
        public readonly List<PbiDataset> Datasets = new();
        public readonly List<PbiDashboard> Dashboards = new();
        public readonly List<PbiCapacity> Capacities = new();
        public readonly Dictionary<string, ExportJob> Exports = new();
        private readonly byte[] _embedKey = RandomNumberGenerator.GetBytes(32);
        public string ApiUrl { get; } = (config["PowerBI:ApiUrl"] ?? "https://localhost:5443/").TrimEnd('/') + "/";

        /// <summary>
        /// An app caller with no profile header sees every workspace in this stub, unlike Power BI,
        /// where a service principal sees only the workspaces it has been added to as a member.
        /// </summary>
        public bool Sees(Caller c, Workspace w) => c.Profile is Guid p
            ? w.Members.Any(m => m.ProfileId == p)
            : c.IsApp || w.Members.Any(m => m.Identifier.Equals(c.ObjectId, StringComparison.OrdinalIgnoreCase) || (c.Email != null && m.Identifier.Equals(c.Email, StringComparison.OrdinalIgnoreCase)));

        /// <summary>The workspace if it exists and the caller can see it; 404 otherwise (as Power BI does for both).</summary>
        public Workspace Group(Caller c, Guid id)
            => Groups.FirstOrDefault(w => w.Id == id && Sees(c, w)) ?? throw ApiError.NotFound("Workspace", id);
        public PbiReport Report(Caller c, Guid groupId, Guid id)
        {
            Group(c, groupId);
            return Reports.FirstOrDefault(r => r.GroupId == groupId && r.Id == id) ?? throw ApiError.NotFound("Report", id);
        }
        /// <summary>A dataset by id among the workspaces the caller sees.</summary>
        public PbiDataset VisibleDataset(Caller c, string id)
            => Datasets.FirstOrDefault(d => d.Id.Equals(id, StringComparison.OrdinalIgnoreCase) && Groups.Any(w => w.Id == d.GroupId && Sees(c, w)));

        public Workspace AddGroup(string name, Caller creator)
        {
            if (string.IsNullOrWhiteSpace(name)) throw ApiError.Bad("name is required");
            if (Groups.Any(w => w.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)))
                throw new ApiError(409, "PowerBIEntityAlreadyExists", $"A workspace named '{name}' already exists");
            var w = new Workspace { Id = Guid.NewGuid(), Name = name.Trim() };
            if (creator?.Profile is Guid p)
            {
                var profile = Profiles.First(x => x.Id == p);
                w.Members.Add(new Member { Identifier = p.ToString(), PrincipalType = "App", AccessRight = "Admin", DisplayName = profile.DisplayName, ProfileId = p, GraphId = p.ToString() });
            }
            else if (creator != null)
                w.Members.Add(new Member { Identifier = creator.IsApp ? creator.ObjectId : creator.Email ?? creator.ObjectId, PrincipalType = creator.IsApp ? "App" : "User", AccessRight = "Admin", GraphId = creator.ObjectId, Email = creator.IsApp ? null : creator.Email });
            Groups.Add(w);
            return w;
        }

        public void RemoveGroup(Workspace w)
        {
            Groups.Remove(w);
            Reports.RemoveAll(r => r.GroupId == w.Id); Datasets.RemoveAll(d => d.GroupId == w.Id); Dashboards.RemoveAll(d => d.GroupId == w.Id);
        }

        // ---------------- JSON shapes (as the REST API writes them) ----------------
        public static object List<T>(IEnumerable<T> items, string context) => new Dictionary<string, object> { ["@odata.context"] = context, ["value"] = items.ToList() };
        /// <summary>
        /// isReadOnly is always false in this stub, while Power BI reports whether the workspace is
        /// read-only for the caller.
        /// </summary>
        public object Json(Workspace w) => new { id = w.Id, name = w.Name, isReadOnly = false, isOnDedicatedCapacity = w.CapacityId != null, capacityId = w.CapacityId, type = "Workspace" };
        public object Json(Member m) => new
        {
            groupUserAccessRight = m.AccessRight, identifier = m.Identifier, principalType = m.PrincipalType, emailAddress = m.Email, displayName = m.DisplayName, graphId = m.GraphId,
            profile = m.ProfileId is Guid p && Profiles.FirstOrDefault(x => x.Id == p) is { } pr ? Json(pr) : null,
        };
        public static object Json(Profile p) => new { id = p.Id, displayName = p.DisplayName };
        public object Json(PbiReport r) => new
        {
            id = r.Id, name = r.Name, datasetId = r.DatasetId, reportType = r.ReportType,
            datasetWorkspaceId = Datasets.FirstOrDefault(d => d.Id.Equals(r.DatasetId, StringComparison.OrdinalIgnoreCase))?.GroupId,
            embedUrl = $"{ApiUrl}reportEmbed?reportId={r.Id}&groupId={r.GroupId}", webUrl = $"{ApiUrl}groups/{r.GroupId}/reports/{r.Id}",
        };
        /// <summary>
        /// isRefreshable is always true in this stub, whereas Power BI reports it per dataset.
        /// </summary>
        public object Json(PbiDataset d) => new
        {
            id = d.Id, name = d.Name, isEffectiveIdentityRequired = d.Roles.Count > 0, isEffectiveIdentityRolesRequired = d.Roles.Count > 0, isRefreshable = true,
            createReportEmbedURL = $"{ApiUrl}reportEmbed?datasetId={d.Id}&groupId={d.GroupId}", webUrl = $"{ApiUrl}groups/{d.GroupId}/datasets/{d.Id}",
        };
        public object Json(PbiDashboard d) => new
        { id = d.Id, displayName = d.DisplayName, isReadOnly = false, embedUrl = $"{ApiUrl}dashboardEmbed?dashboardId={d.Id}&groupId={d.GroupId}", webUrl = $"{ApiUrl}groups/{d.GroupId}/dashboards/{d.Id}" };
        /// <summary>
        /// admins is always empty and capacityUserAccessRight is always "Admin" in this stub,
        /// whereas Power BI returns the capacity's real admins and the caller's own access right.
        /// </summary>
        public static object Json(PbiCapacity c) => new
        { id = c.Id, displayName = c.DisplayName, sku = c.Sku, state = c.ArmState == "Paused" ? "Suspended" : "Active", region = c.Region, admins = Array.Empty<string>(), capacityUserAccessRight = "Admin" };
        public object Json(ExportJob e) => new
        {
            id = e.Id, createdDateTime = e.Created, lastActionDateTime = e.LastAction, reportId = e.ReportId, reportName = e.ReportName, status = e.Status,
            percentComplete = e.Percent, resourceFileExtension = Extension(e.Format), expirationTime = e.Created.AddHours(24),
            resourceLocation = e.Status == "Succeeded" ? $"{ApiUrl}v1.0/myorg/groups/{e.GroupId}/reports/{e.ReportId}/exports/{Uri.EscapeDataString(e.Id)}/file" : null,
            error = e.Error == null ? null : new { code = "ExportFailed", message = e.Error },
        };
        /// <summary>
        /// The sku capacity is fixed at 1, mode at "Gen2" and administration members at an empty
        /// list in this stub, while Azure returns the resource's actual settings.
        /// </summary>
        public static object ArmJson(PbiCapacity c) => new
        {
            id = $"/subscriptions/{c.Subscription}/resourceGroups/{c.ResourceGroup}/providers/Microsoft.PowerBIDedicated/capacities/{c.Name}",
            name = c.Name, type = "Microsoft.PowerBIDedicated/capacities", location = c.Region,
            sku = new { name = c.Sku, tier = c.Sku.StartsWith('A') ? "PBIE_Azure" : "Premium", capacity = 1 },
            properties = new { state = c.ArmState, provisioningState = c.ArmState, mode = "Gen2", friendlyName = c.DisplayName, administration = new { members = Array.Empty<string>() } },
        };

        public static string Extension(string format) => "." + format.ToLowerInvariant();

        // ---------------- embed tokens ----------------
        /// <summary>A token string computed from the request: its scope as base64url JSON plus an HMAC over it.</summary>
        public EmbedTokenRecord IssueEmbedToken(string kind, JsonObject request, object scope)
        {
            var rec = new EmbedTokenRecord { TokenId = Guid.NewGuid(), Expiration = DateTime.UtcNow.AddHours(1) };
            var payload = Tokens.B64(JsonSerializer.SerializeToUtf8Bytes(new
            { tokenId = rec.TokenId, kind, scope, accessLevel = request.Str("accessLevel") ?? "View", identities = request.Get("identities"), exp = new DateTimeOffset(rec.Expiration).ToUnixTimeSeconds() }));
            rec.Token = payload + "." + Tokens.B64(HMACSHA256.HashData(_embedKey, Encoding.ASCII.GetBytes(payload)));
            return rec;
        }

        /// <summary>Power BI's rule for RLS: a dataset with roles needs an effective identity naming it, and named roles must exist.</summary>
        public void CheckIdentities(JsonObject request, IEnumerable<PbiDataset> datasets)
        {
            var identities = request.Arr("identities").OfType<JsonObject>().ToList();
            foreach (var d in datasets)
            {
                var mine = identities.Where(i => i.Arr("datasets").Any(x => x.ToString().Equals(d.Id, StringComparison.OrdinalIgnoreCase))).ToList();
                if (d.Roles.Count > 0 && mine.Count == 0)
                    throw ApiError.Bad($"Creating embed token for accessing dataset {d.Id} requires effective identity to be provided");
                foreach (var role in mine.SelectMany(i => i.Arr("roles")).Select(x => x.ToString()))
                    if (!d.Roles.Contains(role, StringComparer.OrdinalIgnoreCase))
                        throw ApiError.Bad($"Role '{role}' does not exist in dataset {d.Id}");
            }
        }

        // ---------------- export files ----------------
        /// <summary>Moves a job one step on per status query: NotStarted → Running → Succeeded (or Failed).</summary>
        public void Advance(ExportJob e, PbiReport report)
        {
            // Here a job moves only when its status is queried, one step per query: the first
            // query sets Running at 50, and the second finishes it. In Power BI, a job runs on the
            // service's own schedule however often it is polled.
            if (e.Status is "Succeeded" or "Failed") return;
            e.Polls++; e.LastAction = DateTime.UtcNow;
            if (e.Polls == 1) { e.Status = "Running"; e.Percent = 50; return; }
            var cfg = e.Request.Get("powerBIReportConfiguration") as JsonObject;
            var missing = cfg?.Arr("pages").OfType<JsonObject>().Select(p => p.Str("pageName")).FirstOrDefault(n => n != null && report?.Pages.All(p => p.Name != n) != false);
            e.Error = report == null ? "The report was deleted" : missing != null ? $"Page '{missing}' not found in the report" : null;
            if (e.Error != null) { e.Status = "Failed"; e.Percent = 100; return; }
            e.Status = "Succeeded"; e.Percent = 100;
            e.File = MakeFile(e, report);
        }

        /// <summary>The exported file: a small document in the right container format whose text describes the request.</summary>
        public byte[] MakeFile(ExportJob e, PbiReport r)
        {
            var cfg = e.Request.Get("powerBIReportConfiguration") as JsonObject ?? new JsonObject();
            var pages = cfg.Arr("pages").OfType<JsonObject>().Select(p => p.Str("pageName") + (p.Str("visualName") is { } v ? "/" + v : "")).ToList();
            var lines = new List<string>
            {
                $"Report: {r.Name} ({r.Id})", $"Workspace: {r.GroupId}", $"Type: {r.ReportType}", $"Format: {e.Format}",
                $"Pages: {(pages.Count > 0 ? string.Join(", ", pages) : string.Join(", ", r.Pages.Select(p => p.Name)))}",
                $"Filters: {string.Join(" and ", cfg.Arr("reportLevelFilters").OfType<JsonObject>().Select(f => f.Str("filter")))}",
                $"Identities: {string.Join("; ", cfg.Arr("identities").OfType<JsonObject>().Select(i => $"{i.Str("username")} [{string.Join(",", i.Arr("roles"))}]"))}",
                $"Bookmark: {(cfg.Get("defaultBookmark") as JsonObject)?.Str("name") ?? (((cfg.Get("defaultBookmark") as JsonObject)?.Str("state")) is { } s ? "state " + s.Length + " chars" : "")}",
                $"Dataset: {cfg.Str("datasetToBind") ?? r.DatasetId}", $"Export: {e.Id} at {e.Created:O}",
            };
            var text = string.Join("\n", lines);
            // Power BI renders the report's pages into the requested format. This stub returns a
            // small file in that container format whose text only lists the request's fields.
            return e.Format switch
            {
                "PDF" => Pdf(lines),
                "PNG" => Png(text),
                "CSV" => Encoding.UTF8.GetBytes("Field,Value\n" + string.Join("\n", lines.Select(l => l.Split(": ", 2)).Select(p => p[0] + ",\"" + p[1].Replace("\"", "\"\"") + "\""))),
                _ => Zip(e.Format, text),
            };
        }

        private static byte[] Pdf(List<string> lines)
        {
            static string Esc(string s) => s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var stream = "BT /F1 11 Tf 50 800 Td 14 TL\n" + string.Join("\n", lines.Select(l => $"({Esc(new string(l.Select(ch => ch < 128 ? ch : '?').ToArray()))}) '")) + "\nET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {stream.Length} >>\nstream\n{stream}\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++) { offsets.Add(sb.Length); sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n"); }
            var xref = sb.Length;
            sb.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
            sb.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        private static byte[] Png(string text)
        {
            var ms = new MemoryStream();
            ms.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10]);
            void Chunk(string type, byte[] data)
            {
                var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                ms.Write(BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(data.Length)));
                ms.Write(body);
                ms.Write(BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(Crc32(body))));
            }
            // Power BI renders the report page as an image. This stub writes a single white pixel
            // and carries the request text in a tEXt chunk.
            Chunk("IHDR", [0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0]);                       // 1x1, 8-bit RGB
            Chunk("tEXt", Encoding.Latin1.GetBytes("Description\0" + text));
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write([0, 255, 255, 255]);
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", []);
            return ms.ToArray();
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
            return ~crc;
        }

        /// <summary>PPTX/XLSX: an Office-style zip (content types + one part holding the text).</summary>
        private static byte[] Zip(string format, string text)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                void Put(string name, string content) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(content); }
                Put("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/><Default Extension=\"txt\" ContentType=\"text/plain\"/></Types>");
                Put($"{format.ToLowerInvariant()}/export.txt", text);
            }
            return ms.ToArray();
        }
    }
}
