/*
 * Declares Power BI capacity operations that each take a ready PowerBIClient: list capacities, and
 * assign or remove a tenant's capacity.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ICapacityRepository
    {
        Task<Capacities> GetCapacities(PowerBIClient powerBIClient);
        Task AssignCapacity(Guid tenantId, Guid capacityId, PowerBIClient powerBIClient);
        Task RemoveCapacity(Guid tenantId, PowerBIClient powerBIClient);
    }
}
