/*
 * Holds the secrets the functions need, read from Azure Key Vault. The constructor only prepares a
 * client that authenticates through AzureServiceTokenProvider. FetchCredentials must run before
 * any field is read; it fills the public fields and builds a SQL connection string from them.
 */
using TELTARO.BIHub.EmailService.Interface;
using Microsoft.Azure.KeyVault;
using Microsoft.Azure.Services.AppAuthentication;
using Microsoft.Azure.WebJobs;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TELTARO.BIHub.EmailService.Services
{
    public class Keyvault : IKeyvault
    {
        private IConfiguration _configuration;
        private KeyVaultClient _keyVaultClient;
        public string ClientId;
        public string ClientSecret;
        public string ConnectionString;
        public string SenderEmail;
        public string SenderPassword;
        public string ServerName;
        public string DatabaseName;
        public string TenantId;
        public string AccountStorageName;
        public string ServicePrincipalObjectId;
        public string FunctionAppUrl;

        public Keyvault(IConfiguration configuration)
        {
            _configuration = configuration;
            var tokenProvider = new AzureServiceTokenProvider();
            _keyVaultClient = new KeyVaultClient(
                   new KeyVaultClient.AuthenticationCallback(
                       tokenProvider.KeyVaultTokenCallback));
        }
        public async Task FetchCredentials()
        {
            // Results are read back by position, so this array and the index assignments below
            // must stay in the same order.
            var secretsToFetch = new[]
            { "ClientId", "ClientSecret", "SenderEmail", "EmailPassword", "ServerName", "DatabaseName" , "AzureBlobStorageAccountName", "TenantId","ServicePrincipalObjectId", "SendEmailNowFunctionURL"};

            // Requests all ten secrets at once from the vault named by the KeyVaultUri setting; if
            // any request fails, WhenAll throws before any field is set.
            var secretTasks =  secretsToFetch.Select(async secretName =>

              await _keyVaultClient.GetSecretAsync(_configuration["KeyVaultUri"], secretName))
              .ToList();
             await Task.WhenAll(secretTasks);
             ClientId = secretTasks[0].Result.Value;
             ClientSecret = secretTasks[1].Result.Value;
             SenderEmail = secretTasks[2].Result.Value;
             // The secret named EmailPassword fills SenderPassword, and
             // AzureBlobStorageAccountName fills AccountStorageName below.
             SenderPassword = secretTasks[3].Result.Value;
             ServerName = secretTasks[4].Result.Value;
             DatabaseName = secretTasks[5].Result.Value;
             AccountStorageName = secretTasks[6].Result.Value;
             TenantId = secretTasks[7].Result.Value;
             ServicePrincipalObjectId = secretTasks[8].Result.Value;
             // Keeps only the text before the first "/api", so a function URL such as
             // host/api/SendEmailTrigger is reduced to its host part.
             FunctionAppUrl = secretTasks[9].Result.Value.Split("/api")[0];
             // Uses Active Directory service principal authentication with encryption, with the
             // client ID and secret as credentials.
             ConnectionString = $"Server={ServerName};Authentication=Active Directory Service Principal; Encrypt=True; Database={DatabaseName}; User Id={ClientId}; Password={ClientSecret}";
        }
    }
}
