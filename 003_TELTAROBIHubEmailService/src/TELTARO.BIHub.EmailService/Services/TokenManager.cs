using TELTARO.BIHub.EmailService.Interface;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Microsoft.PowerBI.Api;
using Microsoft.Rest;

namespace TELTARO.BIHub.EmailService.Services
{
    /// <summary>
    /// Manges tokens
    /// </summary>
    public class TokenManager : ITokenManager
    {
        private string? tenantId;
        private string? clientId;
        private string? clientSecret;
        private List<string>? powerBIScopes;
        private string? accessToken;
        private string? powerBiUrl;
        private string? resourceUrl;
        private Keyvault _keyvault;
        private ILogger _logger;

        public TokenManager(ILogger logger, IConfiguration configuration, Keyvault keyvault)
        {
            _keyvault = keyvault;
            tenantId = _keyvault.TenantId;
            clientId = _keyvault.ClientId;
            clientSecret = _keyvault.ClientSecret;
            powerBIScopes = new List<string>() { configuration["ServicePrincipal:PowerBIScopes"] };
            powerBiUrl = configuration["PowerBIUrl"];
            resourceUrl = configuration["ServicePrincipal:Instance"];
            _logger = logger;
        }

        /// <summary>
        /// Creates power bi client without service principal profile id
        /// </summary>
        /// <returns></returns>
        public async Task<PowerBIClient> GetPowerBIClient()
        {
            // A fresh token is acquired each time a client is created. The accessToken field only
            // holds the most recent one.
            accessToken = await GetAccessToken();

            //Create a TokenCredentials with "Bearer" as the AuthorizationHeader value
            var tokenCredentials = new TokenCredentials(accessToken, "Bearer");
            //Create a Power BI Client object. It will be used to call Power BI APIs.
            return new PowerBIClient(new Uri(powerBiUrl), tokenCredentials);
        }

        /// <summary>
        /// Creates power bi client with service principal profile id
        /// </summary>
        /// <param name="servicePrincipalProfileId"></param>
        /// <returns></returns>
        public async Task<PowerBIClient> GetPowerBIClient(Guid servicePrincipalProfileId)
        {
            accessToken = await GetAccessToken();

            //Create a TokenCredentials with "Bearer" as the AuthorizationHeader value
            var tokenCredentials = new TokenCredentials(accessToken, "Bearer");
            //Create a Power BI Client object. It will be used to call Power BI APIs.
            return new PowerBIClient(new Uri(powerBiUrl), tokenCredentials, servicePrincipalProfileId);
        }

        /// <summary>
        /// This method creates the access token without service principal profile id
        /// </summary>
        /// <returns>string</returns>
        public async Task<string> GetAccessToken()
        {
            // Creating an instance of confidential client application.
            var confidentialClientApplication = ConfidentialClientApplicationBuilder.Create(clientId).WithClientSecret(clientSecret).WithAuthority(new Uri(resourceUrl + tenantId)).Build();

            // Creating and returning access token from confidential client application.
            var result = await confidentialClientApplication.AcquireTokenForClient(powerBIScopes).ExecuteAsync();
            return result.AccessToken;
        }
    }

           
}
