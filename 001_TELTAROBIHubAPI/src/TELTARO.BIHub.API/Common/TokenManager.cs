/*
 * Creates Power BI API clients authenticated as a service principal. Each GetPowerBIClient call
 * first acquires an app-only access token with the client-credentials flow. It then has the client
 * wrapper build a client for the Power BI base URL, optionally bound to a service principal
 * profile. Settings are read once in the constructor. A new confidential client application is
 * built for every token, so no token cache carries over between calls.
 */
using Microsoft.Identity.Client;
using Microsoft.PowerBI.Api;
using Microsoft.Rest;
using TELTARO.BIHub.API.Interface;

namespace TELTARO.BIHub.API.Common
{
    /// <summary>
    /// Power BI clients signed in as the service principal, on the Admin API's TokenManager settings.
    /// </summary>
    public class TokenManager : ITokenManager
    {
        private readonly string tenantId;
        private readonly string clientId;
        private readonly string clientSecret;
        private readonly List<string> powerBIScopes;
        private readonly string powerBiUrl;
        private readonly string resourceUrl;
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public TokenManager(IConfiguration configuration, IPowerBIClientWrapper powerBIClientWrapper)
        {
            // This is a two-step lookup: the ServicePrincipal setting holds the name of another
            // configuration key, and the value is read from that key. ClientId and SecretId are
            // read the same way.
            tenantId = configuration[configuration["ServicePrincipal:TenantId"]];
            clientId = configuration[configuration["ServicePrincipal:ClientId"]];
            clientSecret = configuration[configuration["ServicePrincipal:SecretId"]];
            // A single scope is requested, taken verbatim from configuration.
            powerBIScopes = new List<string> { configuration["ServicePrincipal:PowerBIScopes"] };
            powerBiUrl = configuration["PowerBIUrl"];
            resourceUrl = configuration["ServicePrincipal:Instance"];
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        public async Task<PowerBIClient> GetPowerBIClient()
        {
            var tokenCredentials = new TokenCredentials(await GetAccessToken(), "Bearer");
            return _powerBIClientWrapper.GetPowerBIClient(new Uri(powerBiUrl), tokenCredentials);
        }

        public async Task<PowerBIClient> GetPowerBIClient(Guid servicePrincipalProfileId)
        {
            var tokenCredentials = new TokenCredentials(await GetAccessToken(), "Bearer");
            return _powerBIClientWrapper.GetPowerBIClient(new Uri(powerBiUrl), tokenCredentials, servicePrincipalProfileId);
        }

        private async Task<string> GetAccessToken()
        {
            IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithClientSecret(clientSecret)
                .WithAuthority(new Uri(resourceUrl + tenantId))
                .Build();
            AuthenticationResult result = await app.AcquireTokenForClient(powerBIScopes).ExecuteAsync();
            return result.AccessToken;
        }
    }
}
