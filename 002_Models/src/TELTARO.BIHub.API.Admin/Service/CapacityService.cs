/*
 * Exposes Power BI capacity operations by combining three collaborators. The token manager
 * supplies authenticated clients and the ARM resource objects derived from them, the repository
 * and ARM wrapper perform the calls, and this class shapes the results. Listing, assigning and
 * removing go through the Power BI client; resource-group listing, start and pause go through ARM.
 * Start and pause turn an ARM 404 into an HttpRequestException with NotFound, so callers see the
 * same error type as elsewhere. Any other failure propagates unchanged.
 */
using Azure;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class CapacityService : ICapacityService
    {
        private readonly ICapacityRepository _capacityRepository;
        private readonly ITokenManager _tokenManager;
        private readonly IArmClientWrapper _armClientWrapper;

        public CapacityService(ICapacityRepository capacityRepository, ITokenManager tokenManager, IArmClientWrapper armClientWrapper)
        {
            _capacityRepository = capacityRepository;
            _tokenManager = tokenManager;
            _armClientWrapper = armClientWrapper;
        }

        public async Task<List<CapacityModel>> GetCapacities()
        {
            // A Power BI client is fetched from the token manager on each call and handed to the
            // repository, which does not hold one of its own.
            var powerBIClient = await _tokenManager.GetPowerBiClient();
            var capacities = await _capacityRepository.GetCapacities(powerBIClient);
            // Each Power BI capacity becomes one CapacityModel, in the order returned. The
            // repository's result and its Value list must not be null, since both are read
            // directly.
            return capacities.Value.Select(capacity => new CapacityModel
            {
                CapacityId = capacity.Id,
                CapacityName = capacity.DisplayName,
                Sku = capacity.Sku,
                CapacityState = capacity.State,
                Region = capacity.Region
            }).ToList();
        }

        public async Task<List<ResourceGroupCapacityModel>> GetResourceGroupCapacities()
        {
            // The resource group is resolved from an ARM client, so that client is obtained first.
            // The wrapper lists that group's capacities, and the token manager converts them to
            // models asynchronously.
            var resourceGroupResource = _tokenManager.GetResourceGroupResource(_tokenManager.GetArmClient());
            return await _tokenManager.GetResourceGroupCapacityModelData(_armClientWrapper.GetResourceGroupCapacities(resourceGroupResource));
        }

        public async Task StartCapacity(string capacityName)
        {
            try
            {
                // The capacity is looked up by name under the resource group. Whether the lookup
                // or the start call reports 404, the catch below handles it.
                await _armClientWrapper.StartCapacity(_tokenManager.GetDedicatedCapacityResource(_tokenManager.GetArmClient(), capacityName));
            }
            catch (RequestFailedException ex) when (ex.Status == (int)HttpStatusCode.NotFound)
            {
                // Only status 404 is translated. The when filter lets every other ARM status
                // escape as a RequestFailedException.
                throw new HttpRequestException(MessageConstants.CAPACITY_NOT_FOUND, null, HttpStatusCode.NotFound);
            }
        }

        public async Task PauseCapacity(string capacityName)
        {
            try
            {
                // Same lookup and 404 translation as StartCapacity, but it ends with the pause
                // call.
                await _armClientWrapper.PauseCapacity(_tokenManager.GetDedicatedCapacityResource(_tokenManager.GetArmClient(), capacityName));
            }
            catch (RequestFailedException ex) when (ex.Status == (int)HttpStatusCode.NotFound)
            {
                throw new HttpRequestException(MessageConstants.CAPACITY_NOT_FOUND, null, HttpStatusCode.NotFound);
            }
        }

        public async Task AssignCapacity(Guid tenantId, Guid capacityId)
        {
            // The Power BI client is awaited before the repository call starts, because it is one
            // of that call's arguments.
            await _capacityRepository.AssignCapacity(tenantId, capacityId, await _tokenManager.GetPowerBiClient());
        }

        public async Task RemoveCapacity(Guid tenantId)
        {
            await _capacityRepository.RemoveCapacity(tenantId, await _tokenManager.GetPowerBiClient());
        }
    }
}
