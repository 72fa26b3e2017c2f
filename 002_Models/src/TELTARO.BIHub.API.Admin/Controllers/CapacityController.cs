/*
 * Serves the admin HTTP endpoints for capacities: listing them, listing them grouped under
 * resource groups, starting or pausing one by name, assigning one to a tenant or removing it, and
 * refreshing the capacity details stored on tenants. Each action awaits a single call on
 * ICapacityService or ITenantService. On success, every action except the resource-group listing
 * records a trace through ICustomTelemetry, then returns 200. The body is either the data or a
 * ResponseModel built from a message constant. Any exception is logged by its message and turned
 * into a JSON error body, with a status code taken from the exception or defaulting to 500.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// CapacityController : This will expose different endpoints related to get capacities, assign and remove capacity and start and pause capacity.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    public class CapacityController : Controller
    {
        /// <summary>
        /// Backs the list, start, pause, assign and remove endpoints; the two refresh endpoints use
        /// the tenant service instead.
        /// </summary>
        private readonly ICapacityService _capacityService;
        /// <summary>
        /// Receives the ILogger&lt;CapacityController&gt; from the constructor; only exception
        /// messages are written to it, so stack traces are not logged here.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Receives a trace event after each successful call, except the resource-group listing.
        /// </summary>
        private readonly ICustomTelemetry _telemetry;
        /// <summary>
        /// Used only by RefreshCapacities and RefreshCapacity.
        /// </summary>
        private readonly ITenantService _tenantService;
        /// <summary>
        /// Capacity Controller Constructor
        /// </summary>
        /// <param name="capacityService"></param>
        /// <param name="logger"></param>
        /// <param name="itelemetry"></param>
        /// <param name="tenantService"></param>
        public CapacityController(ICapacityService capacityService, ILogger<CapacityController> logger, ICustomTelemetry itelemetry, ITenantService tenantService)
        {
            _capacityService = capacityService;
            _logger = logger;
            _telemetry = itelemetry;
            _tenantService = tenantService;
        }

        /// <summary>
        /// This API will get all the capacities archived from backend database
        /// </summary>
        /// <returns></returns>
        [HttpGet("capacities")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CapacityModel))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<List<CapacityModel>>> GetCapacities()
        {
            // The telemetry call sits inside this try after the service call, so if it throws (for
            // example when the request telemetry feature or the object id claim is absent and the
            // ! dereference fails), the client gets a 500 even though the capacities were already
            // fetched.
            try
            {
                // The list's Count is read for the trace payload before it is returned, so a null
                // result from the service would end up in the generic 500 branch.
                var capacityList = await _capacityService.GetCapacities();
                // Arguments are the event name, its message, null, the Application Insights
                // request id, a JSON payload such as {"capacityCount":3} for three capacities, and
                // the caller's object id claim.
                _telemetry.TrackTrace(
                    MessageConstants.GET_CAPACITIES,
                    MessageConstants.GET_CAPACITIES_MESSAGE,
                    null,
                    HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                    JsonConvert.SerializeObject(new { capacityCount = capacityList.Count }),
                    User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
                );
                // The service's list is returned unchanged as the 200 body.
                return Ok(capacityList);
            }
            catch (HttpRequestException ex)
            {
                // HttpRequestException is caught before the general handler, so errors from
                // downstream HTTP calls keep their own status code.
                _logger.LogError(ex.Message);
                // StatusCode is nullable: a downstream 404 converts through the enum to 404 and is
                // passed on, while a failure with no response, such as a connection error, has no
                // status and becomes 500.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                // Any other exception is reported as 500 with the same JSON error shape.
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        /// <summary>
        /// This API will give all the resource groups with all the underlaying capacities
        /// </summary>
        /// <returns></returns>

        [HttpGet("resourceGroupCapacities/")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<ResourceGroupCapacityModel>))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<List<ResourceGroupCapacityModel>>> GetResourceGroupCapacities()
        {
            try
            {
                // Unlike the other actions, this one records no telemetry trace, so only failures
                // leave a trace (in the log).
                var capacityList = await _capacityService.GetResourceGroupCapacities();
                return Ok(capacityList);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // Same status mapping as GetCapacities: the downstream status code if present,
                // otherwise 500.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        /// <summary>
        /// This API will resume the capacity
        /// </summary>
        /// <param name="capacityName"></param>
        /// <returns></returns>
        [HttpPost("capacities/startCapacity")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(UnauthorizedErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> StartCapacity([Required] string capacityName)
        {
            try
            {
                // With [ApiController], capacityName binds from the query string, and [Required]
                // causes an automatic 400 before this method runs if it is missing.
                await _capacityService.StartCapacity(capacityName);
                // The same constant is used as both the event name and the message; the payload
                // records the name, such as {"capacityName":"cap1"}.
                _telemetry.TrackTrace(
                    MessageConstants.STARTED_CAPACITY,
                    MessageConstants.STARTED_CAPACITY,
                    null,
                    HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                    JsonConvert.SerializeObject(new { capacityName = capacityName }),
                    User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
                );
                // The 200 body is a ResponseModel wrapping the started-capacity message, not the
                // capacity itself.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.STARTED_CAPACITY));

            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        /// <summary>
        /// This API will pause the capacity
        /// </summary>
        /// <param name="capacityName"></param>
        /// <returns></returns>
        [HttpPost("capacities/pauseCapacity")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(UnauthorizedErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> PauseCapacity([Required] string capacityName)
        {
            try
            {
                // Mirrors StartCapacity: the same query binding and [Required] check, the same
                // telemetry shape and the same error mapping, differing only in the service call
                // and constants.
                await _capacityService.PauseCapacity(capacityName);
                _telemetry.TrackTrace(
                    MessageConstants.PAUSED_CAPACITY,
                    MessageConstants.PAUSED_CAPACITY,
                    null,
                    HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                    JsonConvert.SerializeObject(new { capacityName = capacityName }),
                    User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
                );
                // Reuses the paused-capacity constant as the response message, just as it did for
                // the trace.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.PAUSED_CAPACITY));

            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        /// <summary>
        /// This API will assign the  particular capacity to the tenant
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="capacityId"></param>
        /// <returns></returns>
        [HttpPost("tenant/{tenantId}/assign/{capacityId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(UnauthorizedErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> AssignCapacity(Guid tenantId, Guid capacityId)
        {
            try
            {
                // Both GUIDs come from the route; a segment that is not a valid GUID fails model
                // binding, and [ApiController] answers 400 before this call.
                await _capacityService.AssignCapacity(tenantId, capacityId);
                // The trace uses the POST_CAPACITY constants, while the response below uses
                // ASSIGNED_CAPACITY; the payload carries both ids.
                _telemetry.TrackTrace(
                     MessageConstants.POST_CAPACITY,
                     MessageConstants.POST_CAPACITY_MESSAGE,
                     null,
                     HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                     JsonConvert.SerializeObject(new { tenantId = tenantId, capacityId = capacityId }),
                     User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
                 );
                // A 200 here only means the service call completed without throwing.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.ASSIGNED_CAPACITY));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        /// <summary>
        /// This API will remove the assigned capacity from the tenant
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        [HttpDelete("tenant/{tenantId}/unassign")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(UnauthorizedErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> RemoveCapacity(Guid tenantId)
        {
            try
            {
                // Only the tenant id is passed, so the service decides which capacity to detach;
                // the trace records only the tenant id.
                await _capacityService.RemoveCapacity(tenantId);
                _telemetry.TrackTrace(
                  MessageConstants.DELETE_CAPACITY,
                  MessageConstants.DELETE_CAPACITY_MESSAGE,
                  null,
                  HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                  JsonConvert.SerializeObject(new { tenantId = tenantId }),
                  User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
              );
                // Success is reported with REMOVED_CAPACITY, a different constant from the
                // DELETE_CAPACITY pair used for the trace.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.REMOVED_CAPACITY));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        /// <summary>
        /// This API will refresh capacity details for all tenants
        /// </summary>
        /// <returns></returns>
        [HttpPost("/tenants/refreshCapacities")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> RefreshCapacities()
        {
            try
            {
                // The parameterless overload refreshes every tenant; the route template starts
                // with "/", so it is taken as root-relative instead of being combined with a
                // controller route prefix.
                await _tenantService.RefreshCapacityDetailsInTenant();
                // The payload argument is null because this action has no input to record.
                _telemetry.TrackTrace(
                    MessageConstants.POST_REFRESH_CAPACITIES,
                    MessageConstants.POST_REFRESH_CAPACITIES_MESSAGE,
                    null,
                    HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                    null,
                    User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
                );
                // Uses the same success message as the single-tenant refresh.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.CAPACITY_REFRESH_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        /// <summary>
        /// This API will refresh capacity details for a specific tenant
        /// </summary>
        /// <returns></returns>
        [HttpPost("/tenants/{tenantId}/refreshCapacity")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(UnauthorizedErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> RefreshCapacity(Guid tenantId)
        {
            try
            {
                // The tenant-scoped overload of the same service method; tenantId binds from the
                // root-relative route, so a value that is not a GUID gets an automatic 400.
                await _tenantService.RefreshCapacityDetailsInTenant(tenantId);
                // The payload records which tenant was refreshed, unlike the all-tenant version,
                // which sends null.
                _telemetry.TrackTrace(
                    MessageConstants.POST_REFRESH_CAPACITY,
                    MessageConstants.POST_REFRESH_CAPACITY_MESSAGE,
                    null,
                    HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                    JsonConvert.SerializeObject(new { tenantId = tenantId }),
                    User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
                );
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.CAPACITY_REFRESH_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // Same mapping as the other actions: the downstream HTTP status if present,
                // otherwise 500.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
    }
}
