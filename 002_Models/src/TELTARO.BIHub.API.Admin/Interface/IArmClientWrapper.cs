/*
 * Wraps the ARM capacity operations, starting or pausing one Power BI dedicated capacity and
 * listing a resource group's capacities as a lazily paged sequence.
 */
using Azure;
using Azure.ResourceManager.PowerBIDedicated;
using Azure.ResourceManager.Resources;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IArmClientWrapper
    {
        Task StartCapacity(DedicatedCapacityResource dedicatedCapacityResource);
        Task PauseCapacity(DedicatedCapacityResource dedicatedCapacityResource);
        AsyncPageable<DedicatedCapacityResource> GetResourceGroupCapacities(ResourceGroupResource resourceGroupResource);
    }
}
