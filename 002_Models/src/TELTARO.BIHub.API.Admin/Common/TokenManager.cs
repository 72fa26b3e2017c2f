/*
 * Turns configuration into authenticated clients for Power BI, Azure Blob Storage and Azure
 * Resource Manager. The constructor reads all settings once. Several are read indirectly: one key
 * holds the name of another key, and that second key holds the value. Each Power BI client method
 * first gets an app-only token through MSAL with the client secret, then passes it as a bearer
 * credential to the injected wrapper. The ARM methods take the ArmClient from GetArmClient and
 * scope it to the configured subscription and resource group.
 */
using Azure;
using Azure.Core;
using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.PowerBIDedicated;
using Azure.ResourceManager.PowerBIDedicated.Models;
using Azure.ResourceManager.Resources;
using Azure.Storage.Blobs;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.Identity.Client;
using Microsoft.PowerBI.Api;
using Microsoft.Rest;
using System.Diagnostics.CodeAnalysis;

namespace TELTARO.BIHub.API.Admin.Common
{
    [ExcludeFromCodeCoverage]
    public class TokenManager : ITokenManager
    {
        private string tenantId;
        private string clientId;
        private string clientSecret;
        private string servicePrincipalObjectId;
        /// <summary>
        /// The whole PowerBIScopes setting is treated as one scope string inside a one-item list.
        /// </summary>
        private List<string> powerBIScopes;
        /// <summary>
        /// Holds the token from the most recent Get*Client call; every such call overwrites it and
        /// uses it at once.
        /// </summary>
        private string accessToken;
        private string powerBiUrl;
        private string powerBiGroupUrl;
        private string powerBIXMLAEndpointUrl;
        private string resourceUrl;
        private readonly string storageAccountName;
        private readonly string containerName;
        private readonly string storageAccountUrl;
        private readonly string subscriptionId;
        private readonly string resourceGroupName;
        private readonly ClientSecretCredentialOptions armCredentialOptions;
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public TokenManager(IConfiguration configuration, IPowerBIClientWrapper powerBIClientWrapper)
        {
            // These lookups are indirect. If ServicePrincipal:TenantId is "SpTenant", the tenant
            // id is the value stored under "SpTenant". The Power BI URLs, the Instance, the
            // ContainerName and the BlobUrl are read directly.
            tenantId = configuration[configuration["ServicePrincipal:TenantId"]];
            clientId = configuration[configuration["ServicePrincipal:ClientId"]];
            clientSecret = configuration[configuration["ServicePrincipal:SecretId"]];
            servicePrincipalObjectId = configuration[configuration["ServicePrincipal:ObjectId"]];
            powerBIScopes = new List<string> { configuration["ServicePrincipal:PowerBIScopes"] };
            powerBiUrl = configuration["PowerBIUrl"];
            powerBiGroupUrl = configuration["PowerBIGroupUrl"];
            powerBIXMLAEndpointUrl = configuration["PowerBIXMLAEndpointUrl"];
            resourceUrl = configuration["ServicePrincipal:Instance"];
            storageAccountName = configuration[configuration["AzureBlob:StorageAccountName"]];
            containerName = configuration["AzureBlob:ContainerName"];
            storageAccountUrl = configuration["AzureBlob:BlobUrl"];
            resourceGroupName = configuration[configuration["CapacityDetails:ResourceGroupName"]];
            subscriptionId = configuration[configuration["CapacityDetails:SubscriptionId"]];
            // Binds the CapacityDetails:CredentialOptions section to credential options, which are
            // used only by GetArmClient.
            armCredentialOptions = configuration.GetSection("CapacityDetails:CredentialOptions").Get<ClientSecretCredentialOptions>();
            _powerBIClientWrapper = powerBIClientWrapper;
        }

        public async Task<PowerBIClient> GetPowerBiClient()
        {
            accessToken = await GetAccessToken();
            var tokenCredentials = new TokenCredentials(accessToken, "Bearer");
            return _powerBIClientWrapper.GetPowerBIClient(new Uri(powerBiUrl), tokenCredentials);
        }

        /// <summary>
        /// The wrapper receives the service principal profile id, so the client acts within that
        /// profile.
        /// </summary>
        public async Task<PowerBIClient> GetPowerBIClient(Guid servicePrincipalProfileId)
        {
            accessToken = await GetAccessToken();
            var tokenCredentials = new TokenCredentials(accessToken, "Bearer");
            return _powerBIClientWrapper.GetPowerBIClient(new Uri(powerBiUrl), tokenCredentials,servicePrincipalProfileId);
        }

        /// <summary>
        /// The workspace id is appended with no separator, so PowerBIGroupUrl must end with the
        /// path break. For example, "G/" plus a Guid gives "G/" followed by the hyphenated Guid.
        /// </summary>
        public async Task<PowerBIClient> GetPowerBIClientForWokspace(Guid workspaceId)
        {
            accessToken = await GetAccessToken();
            var tokenCredentials = new TokenCredentials(accessToken, "Bearer");
            return _powerBIClientWrapper.GetPowerBIClient(new Uri(powerBiGroupUrl+ workspaceId), tokenCredentials);
        }

        /// <summary>
        /// The authority is Instance followed by tenant id; for example, "I/" and "T" give "I/T". A
        /// new application is built on every call, so its in-memory token cache starts empty each
        /// time. MSAL exceptions reach the caller unchanged.
        /// </summary>
        public async Task<string> GetAccessToken()
        {

            string authority = resourceUrl + tenantId;
            IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithClientSecret(clientSecret)
                .WithAuthority(new Uri(authority))
                .Build();
            AuthenticationResult result = await app.AcquireTokenForClient(powerBIScopes)
                .ExecuteAsync();
            return result.AccessToken;

        }

        public string GetDatasourceConnectionString(string workspaceName)
        {
            // For endpoint "E/", workspace "W", client "C", tenant "T" and secret "S", the result
            // is "DataSource=E/W;User ID=app:C@T;Password=S;".
            var connectionString = $"DataSource={powerBIXMLAEndpointUrl}{workspaceName};User ID=app:{clientId}@{tenantId};Password={clientSecret};";
            return connectionString;
        }
        public string GetBlobContainerName()
        {
            return containerName;
        }
        public Guid GetServicePrincipalObjectId()
        {
            // Guid.Parse throws if the configured object id is missing or malformed.
            return Guid.Parse(servicePrincipalObjectId);
        }
        public BlobClient GetBlobClient(string blobName)
        {
            var credentials = new DefaultAzureCredential();
            var uri = new Uri($"https://{storageAccountName}{storageAccountUrl}/{containerName}");
            var containerClient = new BlobContainerClient(uri, credentials);
            var blobClient = containerClient.GetBlobClient(blobName);
            return blobClient;
        }

        public ArmClient GetArmClient()
        {
            try
            {
                var credentials = new ClientSecretCredential(tenantId.ToString(), clientId.ToString(), clientSecret, armCredentialOptions);
                var armClient = new ArmClient(credentials);
                return armClient;
            }
            catch (ArgumentNullException ex)
            {
                // A null credential argument is reported as a 400 HttpRequestException.
                throw new HttpRequestException(ex.Message, null, System.Net.HttpStatusCode.BadRequest);
            }
        }

        public DedicatedCapacityResource GetDedicatedCapacityResource(ArmClient client, string capacityName)
        {
            // The resource id is built from the configured subscription and resource group plus
            // the given capacity name. The returned object is a handle with no data, and nothing
            // is fetched.
            var capacityResourceId = DedicatedCapacityResource.CreateResourceIdentifier(subscriptionId, resourceGroupName, capacityName);
            var dedicatedCapacityResource = client.GetDedicatedCapacityResource(capacityResourceId);
            return dedicatedCapacityResource;
        }

        public ResourceGroupResource GetResourceGroupResource(ArmClient client)
        {
            // Like the capacity handle, this builds a reference without any service request.
            var resourceGroupResourceId = ResourceGroupResource.CreateResourceIdentifier(subscriptionId, resourceGroupName);
            var resourceGroupResource = client.GetResourceGroupResource(resourceGroupResourceId);
            return resourceGroupResource;
        }

        public async Task<List<ResourceGroupCapacityModel>> GetResourceGroupCapacityModelData(AsyncPageable<DedicatedCapacityResource> dedicatedCapacities)
        {
            List<ResourceGroupCapacityModel> resourceGroupCapacities = new();
            // Enumerating the pageable fetches each page as the loop advances and adds one model
            // per capacity; an empty resource group yields an empty list.
            await foreach (var dedicatedCapacity in dedicatedCapacities)
            {
                ResourceGroupCapacityModel resourceGroupCapacity = new ();
                resourceGroupCapacity.CapacityName = dedicatedCapacity.Data.Name;
                resourceGroupCapacity.CapacityState = dedicatedCapacity.Data.ProvisioningState.ToString();
                resourceGroupCapacity.sku = dedicatedCapacity.Data.Sku.Name;
                resourceGroupCapacities.Add(resourceGroupCapacity);
            }
            return resourceGroupCapacities;
        }
    }
}
