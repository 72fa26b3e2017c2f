/*
 * Declares capacity operations without client arguments, adding resource-group listing plus start
 * and pause by capacity name.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ICapacityService
    {
        Task<List<CapacityModel>> GetCapacities();
        Task<List<ResourceGroupCapacityModel>> GetResourceGroupCapacities();
        Task StartCapacity(string capacityName);
        Task PauseCapacity(string capacityName);
        Task AssignCapacity(Guid tenantId, Guid capacityId);
        Task RemoveCapacity(Guid tenantId);
    }
}
