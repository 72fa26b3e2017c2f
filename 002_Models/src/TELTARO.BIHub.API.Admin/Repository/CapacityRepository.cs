/*
 * Lists Power BI capacities and assigns or removes a capacity for a tenant. Each change is made
 * first through the Power BI client wrapper and then recorded through the tenants stored
 * procedure, with Guid.Empty standing for no capacity in both places. Power BI
 * HttpOperationException errors are rethrown as HttpRequestException carrying Power BI's status
 * code and a message built by ResponseHandler.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class CapacityRepository : ICapacityRepository
    {
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;
        private readonly IExecuteProcedure _executeProcedure;

        public CapacityRepository(IPowerBIClientWrapper powerBIClientWrapper, IExecuteProcedure executeProcedure)
        {
            _powerBIClientWrapper = powerBIClientWrapper;
            _executeProcedure = executeProcedure;
        }

        public async Task<Capacities> GetCapacities(PowerBIClient powerBIClient)
        {
            try
            {
                var capacities = await _powerBIClientWrapper.GetCapacitiesAsync(powerBIClient);
                return capacities;
            }
            catch (HttpOperationException ex)
            {
                // Keeps the status code from Power BI's response, so the caller sees the same HTTP
                // status.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }

        public async Task AssignCapacity(Guid tenantId, Guid capacityId, PowerBIClient powerBIClient)
        {
            try
            {
                // Power BI is updated before the database, so the HttpRequestException handler
                // below has an assignment to undo.
                await _powerBIClientWrapper.AssignToCapacityAsync(powerBIClient, tenantId, new AssignToCapacityRequest(capacityId));

                Dictionary<string, object> parameters = new()
                {
                    {"@TenantId", tenantId},
                    {"@CapacityId", capacityId},
                    {"@StatementType", SQLConstants.UPDATE}
                };

                await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.TENANTS_SP);
            }
            catch (HttpOperationException ex)
            {
                // An exception thrown here is not caught by the HttpRequestException handler
                // below, because sibling catch clauses do not see exceptions raised inside another
                // catch.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
            catch (HttpRequestException)
            {
                // Reached when the database write fails with HttpRequestException; assigning
                // Guid.Empty in Power BI undoes the assignment, then a 500 is raised.
                await _powerBIClientWrapper.AssignToCapacityAsync(powerBIClient, tenantId, new AssignToCapacityRequest(Guid.Empty));
                throw new HttpRequestException(MessageConstants.CAPACITY_ASSIGN_ERROR, null, HttpStatusCode.InternalServerError);
            }
        }

        public async Task RemoveCapacity(Guid tenantId, PowerBIClient powerBIClient)
        {
            try
            {
                await _powerBIClientWrapper.AssignToCapacityAsync(powerBIClient, tenantId, new AssignToCapacityRequest(Guid.Empty));

                // Guid.Empty is stored as the capacity to record that none is assigned.
                Dictionary<string, object> parameters = new()
                {
                    {"@TenantId", tenantId},
                    {"@CapacityId", Guid.Empty},
                    {"@StatementType", SQLConstants.UPDATE}
                };
                
                await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.TENANTS_SP);
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
            catch (HttpRequestException)
            {
                // Nothing is undone here: the Power BI removal stays in place, and only the error
                // is replaced with a 500.
                throw new HttpRequestException(MessageConstants.CAPACITY_REVOKE_ERROR, null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
