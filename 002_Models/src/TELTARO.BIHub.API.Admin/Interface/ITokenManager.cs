/*
 * Supplies what the admin services need from Azure and Power BI: clients for the service
 * principal, a given profile or a workspace, a raw access token, datasource connection strings,
 * blob storage access, and Azure Resource Manager handles for dedicated capacities and the
 * resource group. GetResourceGroupCapacityModelData turns an async page of capacities into a list.
 */
using Azure;
using Azure.ResourceManager;
using Azure.ResourceManager.PowerBIDedicated;
using Azure.ResourceManager.Resources;
using Azure.Storage.Blobs;
using Microsoft.PowerBI.Api;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ITokenManager
    {
        Task<PowerBIClient> GetPowerBiClient();
        Task<PowerBIClient> GetPowerBIClient(Guid servicePrincipalProfileId);
        Task<PowerBIClient> GetPowerBIClientForWokspace(Guid workspaceId);
        Task<string> GetAccessToken();
        string GetDatasourceConnectionString(string workspaceName);
        string GetBlobContainerName();
        Guid GetServicePrincipalObjectId();
        BlobClient GetBlobClient(string blobName);
        ArmClient GetArmClient();
        DedicatedCapacityResource GetDedicatedCapacityResource(ArmClient client, string capacityName);
        ResourceGroupResource GetResourceGroupResource(ArmClient client);
        Task<List<ResourceGroupCapacityModel>> GetResourceGroupCapacityModelData(AsyncPageable<DedicatedCapacityResource> dedicatedCapacities);
    }
}
