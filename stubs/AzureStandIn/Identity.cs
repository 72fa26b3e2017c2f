// Stand-in for Azure AD (Microsoft identity platform) and the App Service managed-identity endpoint: client-credentials tokens, OIDC metadata, JWKS, test user tokens.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AzureStandIn
{
    /// <summary>Issues and checks RS256 JWTs. The key is made at first start and kept in the certificate folder, so that
    /// tokens and the APIs' cached signing keys survive a restart of this service.</summary>
    public sealed class Tokens
    {
        private readonly RSA _rsa = RSA.Create();
        private readonly IConfiguration _config;
        public string Kid { get; }
        public string PublicUrl { get; }
        public string TenantId { get; }
        public string Policy { get; }

        public Tokens(IConfiguration config)
        {
            _config = config;
            PublicUrl = (config["StandIn:PublicUrl"] ?? "https://localhost:5443").TrimEnd('/');
            TenantId = config["Identity:TenantId"] ?? "00000000-0000-0000-0000-0000000000aa";
            Policy = config["Identity:Policy"] ?? "bihub";
            var keyFile = Path.Combine(config["CertDir"], "token-signing-key.pem");
            if (File.Exists(keyFile)) _rsa.ImportFromPem(File.ReadAllText(keyFile));
            else
            {
                _rsa.KeySize = 2048;
                File.WriteAllText(keyFile, _rsa.ExportRSAPrivateKeyPem());
                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(keyFile, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            Kid = B64(SHA256.HashData(_rsa.ExportRSAPublicKey()))[..16];
        }

        public string Authority(string policy, string tenant) => $"{PublicUrl}/tfp/{policy}/{tenant}";
        public string Issuer(string policy, string tenant) => Authority(policy, tenant) + "/v2.0";
        public string StsIssuer => $"https://sts.windows.net/{TenantId}/";

        /// <summary>Configured app registrations (Identity:Apps:n:{ClientId,ClientSecrets[],ObjectId,DisplayName}).</summary>
        public IConfigurationSection App(string clientId)
            => _config.GetSection("Identity:Apps").GetChildren().FirstOrDefault(a => string.Equals(a["ClientId"], clientId, StringComparison.OrdinalIgnoreCase));

        public static string B64(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        public static byte[] UnB64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        /// <summary>A signed token: registered claims from the arguments, the rest from <paramref name="claims"/>.</summary>
        public (string token, DateTimeOffset expires) Issue(string issuer, string audience, TimeSpan lifetime, IDictionary<string, object> claims)
        {
            var now = DateTimeOffset.UtcNow;
            var exp = now + lifetime;
            var payload = new Dictionary<string, object>(claims)
            {
                ["aud"] = audience, ["iss"] = issuer, ["iat"] = now.ToUnixTimeSeconds(), ["nbf"] = now.ToUnixTimeSeconds() - 60,
                ["exp"] = exp.ToUnixTimeSeconds(), ["tid"] = TenantId, ["uti"] = B64(RandomNumberGenerator.GetBytes(12)),
            };
            var head = B64(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = Kid }));
            var body = B64(JsonSerializer.SerializeToUtf8Bytes(payload));
            var sig = _rsa.SignData(Encoding.ASCII.GetBytes(head + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return ($"{head}.{body}.{B64(sig)}", exp);
        }

        /// <summary>The claims of a token this service signed and that has not expired, else null (reason in <paramref name="error"/>).</summary>
        public JsonObject Validate(string token, out string error)
        {
            error = "malformed token";
            var parts = token?.Split('.');
            if (parts is not { Length: 3 }) return null;
            try
            {
                if (!_rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), UnB64(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                { error = "invalid signature"; return null; }
                var claims = JsonNode.Parse(UnB64(parts[1])) as JsonObject;
                if (claims?["exp"]?.GetValue<long>() is not long exp || exp < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                { error = "token expired"; return null; }
                error = null;
                return claims;
            }
            catch (Exception e) when (e is FormatException or JsonException or CryptographicException or InvalidOperationException) { return null; }
        }

        /// <summary>The claims of the request's bearer token, or null.</summary>
        public JsonObject FromRequest(HttpRequest req, out string error)
        {
            var h = req.Headers.Authorization.ToString();
            if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) { error = "no bearer token"; return null; }
            return Validate(h[7..].Trim(), out error);
        }

        /// <summary>
        /// Each key carries only the modulus and exponent, without the x5c certificate chain and
        /// x5t thumbprint that the Microsoft identity platform publishes, so a client that reads
        /// the certificate finds none.
        /// </summary>
        public object Jwks()
        {
            var p = _rsa.ExportParameters(false);
            return new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = Kid, n = B64(p.Modulus), e = B64(p.Exponent) } } };
        }
    }

    public static class IdentityRoutes
    {
        public static void Map(WebApplication app)
        {
            var t = app.Services.GetRequiredService<Tokens>();
            var cfg = app.Configuration;

            // Client-credentials grant (MSAL AcquireTokenForClient, Azure.Identity ClientSecretCredential). B2C-form path, and the plain AAD form.
            app.MapPost("/tfp/{policy}/{tenant}/oauth2/v2.0/token", (string policy, string tenant, HttpRequest req) => ClientCredentials(t, policy, tenant, req));
            app.MapPost("/{tenant}/oauth2/v2.0/token", (string tenant, HttpRequest req) => ClientCredentials(t, t.Policy, tenant, req));

            // The discovery document has only these four fields; the Microsoft identity platform's
            // also lists supported response types, scopes, claims, signing algorithms and further
            // endpoints, which clients here cannot read.
            app.MapGet("/tfp/{policy}/{tenant}/v2.0/.well-known/openid-configuration", (string policy, string tenant) => Results.Json(new
            {
                issuer = t.Issuer(policy, tenant),
                authorization_endpoint = t.Authority(policy, tenant) + "/oauth2/v2.0/authorize",
                token_endpoint = t.Authority(policy, tenant) + "/oauth2/v2.0/token",
                jwks_uri = t.Authority(policy, tenant) + "/discovery/v2.0/keys",
            }));
            app.MapGet("/tfp/{policy}/{tenant}/discovery/v2.0/keys", () => Results.Json(t.Jwks()));

            // App Service managed identity: 2019-08-01 (IDENTITY_ENDPOINT + X-IDENTITY-HEADER).
            app.MapGet("/msi/token", (HttpRequest req) =>
            {
                var mi = cfg.GetSection("Identity:ManagedIdentity");
                var version = req.Query["api-version"].ToString();
                var secret = req.Headers["X-IDENTITY-HEADER"].ToString();
                if (version != "2019-08-01")
                    return Results.Json(new { statusCode = 400, message = $"Unsupported api-version '{version}'" }, statusCode: 400);
                if (secret != mi["Secret"])
                    return Results.Json(new { statusCode = 401, message = "Missing or wrong identity header" }, statusCode: 401);
                var resource = req.Query["resource"].ToString();
                if (string.IsNullOrEmpty(resource))
                    return Results.Json(new { statusCode = 400, message = "The resource query parameter is required" }, statusCode: 400);

                var storage = resource.TrimEnd('/').Equals("https://storage.azure.com", StringComparison.OrdinalIgnoreCase);
                // Any client_id, principal_id or mi_res_id query parameter is ignored, and the
                // token is always for the one configured identity, whereas App Service issues it
                // for the user-assigned identity those parameters name.
                var (token, exp) = t.Issue(storage ? t.StsIssuer : t.Issuer(t.Policy, t.TenantId), resource, TimeSpan.FromHours(1), AppClaims(mi["ClientId"], mi["ObjectId"], "1.0"));
                return Results.Json(new { access_token = token, expires_on = exp.ToUnixTimeSeconds().ToString(), resource, token_type = "Bearer", client_id = mi["ClientId"] });
            });

            // Tests and tries: a signed-in user's access token for the APIs.
            app.MapPost("/test/usertoken", (HttpRequest req) => Http.Guard(async () =>
            {
                var b = await Http.Body(req);
                var email = b.Str("email") ?? throw ApiError.Bad("email is required");
                var oid = NameGuid(email).ToString();
                var (token, exp) = t.Issue(t.Issuer(t.Policy, t.TenantId), cfg["Identity:ApiAudience"] ?? "api://bihub-api", TimeSpan.FromHours(1), new Dictionary<string, object>
                {
                    ["oid"] = oid, ["sub"] = oid, ["email"] = email, ["upn"] = email, ["preferred_username"] = email, ["name"] = email.Split('@')[0],
                    ["scp"] = "access_as_user", ["ver"] = "2.0", ["idtyp"] = "user",
                });
                return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = (int)(exp - DateTimeOffset.UtcNow).TotalSeconds, objectId = oid, email });
            }));
        }

        /// <summary>A stable GUID for a name (users never registered here).</summary>
        public static Guid NameGuid(string name) => new(MD5.HashData(Encoding.UTF8.GetBytes(name.ToLowerInvariant())));

        /// <summary>
        /// roles is always an empty array, whereas Azure AD fills it with the app roles granted to
        /// the client application.
        /// </summary>
        private static Dictionary<string, object> AppClaims(string appId, string objectId, string ver) => new()
        {
            ["appid"] = appId, ["azp"] = appId, ["oid"] = objectId, ["sub"] = objectId, ["idtyp"] = "app", ["ver"] = ver, ["roles"] = Array.Empty<string>(),
        };

        private static async Task<IResult> ClientCredentials(Tokens t, string policy, string tenant, HttpRequest req)
        {
            static IResult Fail(int status, string error, int code, string description) => Results.Json(new
            {
                error, error_description = $"AADSTS{code}: {description}", error_codes = new[] { code },
                timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ssZ"), trace_id = Guid.NewGuid(), correlation_id = Guid.NewGuid(),
            }, statusCode: status);

            // Only the configured tenant id matches; Azure AD also accepts a verified domain name
            // of the tenant in this path segment, which gets error 90002 here.
            if (!string.Equals(tenant, t.TenantId, StringComparison.OrdinalIgnoreCase))
                return Fail(400, "invalid_request", 90002, $"Tenant '{tenant}' not found.");
            if (!req.HasFormContentType) return Fail(400, "invalid_request", 900144, "The request body must contain the parameter 'grant_type'.");
            var form = await req.ReadFormAsync();
            string clientId = form["client_id"], secret = form["client_secret"];
            if (form["grant_type"] != "client_credentials")
                return Fail(400, "unsupported_grant_type", 70003, $"The app requested an unsupported grant type '{form["grant_type"]}'.");
            var app = t.App(clientId);
            if (app == null) return Fail(400, "unauthorized_client", 700016, $"Application with identifier '{clientId}' was not found in the directory '{tenant}'.");
            // Only client_secret is checked: a certificate credential sent as client_assertion,
            // which Azure AD accepts, finds no secret here and fails with 7000215.
            if (string.IsNullOrEmpty(secret) || !app.GetSection("ClientSecrets").GetChildren().Any(c => c.Value == secret))
                return Fail(401, "invalid_client", 7000215, "Invalid client secret provided.");
            var scopes = form["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var scope = scopes.FirstOrDefault(s => s.EndsWith("/.default", StringComparison.Ordinal));
            if (scope == null)
                return Fail(400, "invalid_scope", 1002012, $"The provided value for scope {form["scope"]} is not valid. Client credential flows must have a scope value with /.default suffixed to the resource identifier (application ID URI).");

            var resource = scope[..^"/.default".Length];
            var (token, exp) = t.Issue(t.Issuer(policy, tenant), resource, TimeSpan.FromHours(1), AppClaims(clientId, app["ObjectId"], "2.0"));
            var seconds = (int)(exp - DateTimeOffset.UtcNow).TotalSeconds;
            return Results.Json(new { token_type = "Bearer", expires_in = seconds, ext_expires_in = seconds, access_token = token });
        }
    }
}
