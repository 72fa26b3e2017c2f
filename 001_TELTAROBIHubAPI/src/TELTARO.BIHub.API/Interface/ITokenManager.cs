/*
 * Supplies authenticated Power BI clients, optionally bound to a service principal profile.
 */
using Microsoft.PowerBI.Api;

namespace TELTARO.BIHub.API.Interface
{
    public interface ITokenManager
    {
        Task<PowerBIClient> GetPowerBIClient();
        Task<PowerBIClient> GetPowerBIClient(Guid servicePrincipalProfileId);
    }
}
