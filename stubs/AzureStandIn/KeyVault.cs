// Stand-in for Azure Key Vault (secrets, read only): the bearer challenge, then the secret bundle; values from this service's settings (KeyVault:Secrets).
namespace AzureStandIn
{
    public static class KeyVaultRoutes
    {
        public static void Map(WebApplication app)
        {
            var t = app.Services.GetRequiredService<Tokens>();
            var secrets = app.Configuration.GetSection("KeyVault:Secrets");
            // Only the plain name form is routed, so a request for a named secret version finds no
            // route, unlike Key Vault; the version segment in id is this start time, not a
            // 32-character hex version id.
            var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // GET /secrets/{name}/?api-version=7.x (the latest version; the v3 client adds the trailing slash)
            app.MapGet("/secrets/{name}", (string name, HttpRequest req, HttpResponse res) =>
            {
                if (string.IsNullOrEmpty(req.Query["api-version"]))
                    return Error(400, "BadParameter", "The 'api-version' query parameter is required");
                var claims = t.FromRequest(req, out var why);
                if (claims == null || !claims["aud"]!.ToString().TrimEnd('/').Equals("https://vault.azure.net", StringComparison.OrdinalIgnoreCase))
                {
                    res.Headers.WWWAuthenticate = $"Bearer authorization=\"{t.Authority(t.Policy, t.TenantId)}\", resource=\"https://vault.azure.net\"";
                    return Error(401, "Unauthorized", claims == null ? $"AKV10000: Request is missing a Bearer or PoP token ({why})." : "AKV10022: Invalid audience.");
                }
                var value = secrets[name];
                if (value == null)
                    return Error(404, "SecretNotFound", $"A secret with (name/id) {name} was not found in this key vault.");
                return Results.Json(new
                {
                    value, id = $"{req.Scheme}://{req.Host}/secrets/{name}/{created}",
                    attributes = new { enabled = true, created, updated = created, recoveryLevel = "Recoverable+Purgeable" },
                    tags = new Dictionary<string, string>(),
                });
            });
        }

        private static IResult Error(int status, string code, string message) => Results.Json(new { error = new { code, message } }, statusCode: status);
    }
}
