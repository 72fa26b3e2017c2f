/*
 * Wraps the Azure Resource Manager Power BI Dedicated calls that resume or suspend a capacity and
 * list a resource group's capacities, behind an interface so that callers can substitute it.
 */
using Azure;
using Azure.ResourceManager.PowerBIDedicated;
using Azure.ResourceManager.Resources;
using TELTARO.BIHub.API.Admin.Interface;

namespace TELTARO.BIHub.API.Admin.Common
{
    public class ArmClientWrapper : IArmClientWrapper
    {
        public async Task StartCapacity(DedicatedCapacityResource dedicatedCapacityResource)
        {
            // WaitUntil.Completed makes the task finish only when the long-running resume has
            // ended, not when Azure has accepted it; the suspend call below works the same way.
            await dedicatedCapacityResource.ResumeAsync(WaitUntil.Completed);
        }

        public async Task PauseCapacity(DedicatedCapacityResource dedicatedCapacityResource)
        {
            await dedicatedCapacityResource.SuspendAsync(WaitUntil.Completed);
        }

        public AsyncPageable<DedicatedCapacityResource> GetResourceGroupCapacities(ResourceGroupResource resourceGroupResource)
        {
            var result = resourceGroupResource.GetDedicatedCapacities();
            // The pageable is lazy, so no request is sent until the caller enumerates it.
            return result.GetAllAsync();
        }
    }
}
