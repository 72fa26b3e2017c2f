// Stand-in for the Azure cloud services the back end calls (Azure AD sign-in, managed identity, Power BI REST, Power BI Dedicated ARM, XMLA roles, Key Vault): host and shared helpers.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Cryptography.X509Certificates;
using AzureStandIn;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;

// HTTPS on one loopback address (default https://127.0.0.1:5443; also ::1 so that "localhost" answers on both families).
var url = new Uri(config["StandIn:Url"] ?? "https://127.0.0.1:5443");
var certDir = Environment.GetEnvironmentVariable("BIHUB_CERT_DIR") ?? Path.Combine(builder.Environment.ContentRootPath, "..", "..", ".run", "certs");
config["CertDir"] = certDir;
var certPath = Path.Combine(certDir, "server.pfx");
var certPassword = Environment.GetEnvironmentVariable("BIHUB_CERT_PASSWORD") ?? "bihub";
var msiUrl = config["StandIn:MsiUrl"] is { Length: > 0 } m ? new Uri(m) : null;
var cert = X509CertificateLoader.LoadPkcs12FromFile(certPath, certPassword);
builder.WebHost.ConfigureKestrel(k =>
{
    var ip = url.Host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(url.Host.Trim('[', ']'));
    k.Listen(ip, url.Port, l => l.UseHttps(cert));
    if (IPAddress.IsLoopback(ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && CanBindIPv6Loopback())
        k.Listen(IPAddress.IPv6Loopback, url.Port, l => l.UseHttps(cert));
    // Managed identity also on plain HTTP, as App Service serves it (AppAuthentication rejects an HTTPS endpoint without IDENTITY_SERVER_THUMBPRINT).
    if (msiUrl != null) k.Listen(IPAddress.Parse(msiUrl.Host), msiUrl.Port);
});
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull);
builder.Services.AddSingleton<Tokens>();
builder.Services.AddSingleton<PowerBIState>();

var app = builder.Build();
app.Use(async (ctx, next) =>
{
    if (msiUrl != null && ctx.Connection.LocalPort == msiUrl.Port && !ctx.Request.Path.StartsWithSegments("/msi")) { ctx.Response.StatusCode = 404; return; }
    await next();
});
app.MapGet("/", () => Results.Json(new { service = "AzureStandIn", time = DateTimeOffset.UtcNow }));
IdentityRoutes.Map(app);
PowerBIRoutes.Map(app);
KeyVaultRoutes.Map(app);
app.Run();

static bool CanBindIPv6Loopback()
{
    try { using var s = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp); s.Bind(new IPEndPoint(IPAddress.IPv6Loopback, 0)); return true; }
    catch (System.Net.Sockets.SocketException) { return false; }
}

namespace AzureStandIn
{
    /// <summary>Power BI / ARM style error reply: non-2xx with {"error":{"code","message"}}.</summary>
    public sealed class ApiError(int status, string code, string message) : Exception(message)
    {
        public int Status { get; } = status;
        public string Code { get; } = code;
        public IResult ToResult() => Results.Json(new { error = new { code = Code, message = Message } }, statusCode: Status);
        public static ApiError NotFound(string what, object id) => new(404, "PowerBIEntityNotFound", $"{what} '{id}' was not found");
        public static ApiError Bad(string message) => new(400, "InvalidRequest", message);
    }

    public static class Http
    {
        /// <summary>Reads the request body as a JSON object (empty object for an empty body); 400 on malformed JSON.</summary>
        public static async Task<JsonObject> Body(HttpRequest req)
        {
            using var reader = new StreamReader(req.Body);
            var text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
            try { return JsonNode.Parse(text) as JsonObject ?? throw ApiError.Bad("The request body must be a JSON object"); }
            catch (JsonException e) { throw ApiError.Bad("Malformed JSON: " + e.Message); }
        }

        /// <summary>Case-insensitive member lookup (clients differ in casing).</summary>
        public static JsonNode Get(this JsonObject o, string name)
            => o?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        public static string Str(this JsonObject o, string name)
            => o.Get(name) is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString().Trim('"')) : null;
        public static List<JsonNode> Arr(this JsonObject o, string name) => (o.Get(name) as JsonArray)?.Where(n => n != null).ToList() ?? new();
        public static Guid? GuidOf(this JsonObject o, string name) => Guid.TryParse(o.Str(name), out var g) ? g : null;

        /// <summary>Runs a handler and turns an <see cref="ApiError"/> into its JSON reply.</summary>
        public static async Task<IResult> Guard(Func<Task<IResult>> handler)
        {
            try { return await handler(); }
            catch (ApiError e) { return e.ToResult(); }
        }
        public static Task<IResult> Guard(Func<IResult> handler) => Guard(() => Task.FromResult(handler()));
    }
}
