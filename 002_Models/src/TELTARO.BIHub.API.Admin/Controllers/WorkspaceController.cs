/*
 * Endpoints under /tenants/{tenantId}/pbiUsers that list, add, update and remove Power BI
 * workspace users for a tenant by calling IWorkspaceRoleAssignmentService. Each action runs the
 * same sequence: call the service, write an Application Insights trace through ICustomTelemetry,
 * then return the data or a ResponseModel. The trace uses the current request telemetry id as its
 * parent, a JSON dump of the result or the input as the request body, and the caller's object-id
 * claim as the user id. Failures are logged and turned into an ErrorResponse by
 * JsonResponseHandler, which keeps an upstream HTTP status when one exists and uses 500 otherwise.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.Extensions.Logging;
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Admin.Models;
using TELTARO.BIHub.API.Admin.Common;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// ApiController sends an automatic 400 for invalid model state and binds complex parameters
    /// such as WorkspaceRoleAssignmentModel from the JSON body; the route prefix supplies tenantId
    /// to every action.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0"), Route("/tenants/{tenantId}")]
    public class WorkspaceController : Controller
    {
        private IWorkspaceRoleAssignmentService _workspaceRoleAssignmentService;
        private readonly ILogger _logger;
        private readonly ICustomTelemetry _telemetry;

        public WorkspaceController(IWorkspaceRoleAssignmentService workspaceRoleAssignmentService, ILogger<WorkspaceController> logger,ICustomTelemetry itelemetry)
        {
            _workspaceRoleAssignmentService = workspaceRoleAssignmentService;
            _logger = logger;
            _telemetry = itelemetry;
        }

        /// <summary>
        /// This API is used to get the list of workspace users
        /// </summary>
        /// <param name="tenantId"></param>
        /// <response code="200">Returns the Pbi user information for the specific tenant</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("pbiUsers")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(GroupUsers))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(NotFoundErrorResponse))]
        public async Task<ActionResult<GroupUsers>> GetWorkspacePbiUser(Guid tenantId)
        {
            try
            {
                var workspaceRoleAssignment = await _workspaceRoleAssignmentService.GetWorkspacePbiUser(tenantId);
                // The trace runs only after the service call succeeds. If the request has no
                // RequestTelemetry feature or the user has no object-id claim, the dereference
                // throws here, and the general catch returns 500 even though the service work has
                // already been done.
                _telemetry.TrackTrace(MessageConstants.GET_WORKSPACE_USERS, MessageConstants.GET_WORKSPACE_USERS_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(workspaceRoleAssignment), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // Replies 200 with the GroupUsers returned by the service, serialized by the
                // framework.
                return Ok(workspaceRoleAssignment);
            }
            catch (HttpRequestException ex)
            {   
                // Only the message is logged; the exception object and its stack trace are not
                // passed to the logger.
                _logger.LogError(ex.Message);
                // This catch must come before the general Exception catch, because C# requires a
                // more specific type first. An upstream status such as 404 is passed through as
                // the response status, and 500 is used when the exception carries none.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// This API is used to create a new pbi user with role for workspace
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="workspaceRoleAssignmentModel"></param>
        /// <response code="200">Created the user</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("pbiUsers")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(NotFoundErrorResponse))]
        public async Task<ActionResult<ResponseModel>> CreateWorkspacePbiUser(Guid tenantId, WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel)
        {
            try
            {
                // The service returns nothing; success means no exception was thrown.
                await _workspaceRoleAssignmentService.CreateWorkspacePbiUser(tenantId, workspaceRoleAssignmentModel);
                // The traced body here is the submitted model, not a result.
                _telemetry.TrackTrace(MessageConstants.POST_WORKSPACE_USER, MessageConstants.POST_WORKSPACE_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(workspaceRoleAssignmentModel), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // Replies 200 with a fixed success message from MessageConstants.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.ROLE_ASSIGN_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // Same status mapping as in the other actions: the upstream status if present,
                // else 500.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// This API is used to delete a workspace user
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="userIdentifier"></param>
        /// <response code="200">Deleted the user</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpDelete("pbiUsers/{userIdentifier}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(NotFoundErrorResponse))]
        public async Task<ActionResult<ResponseModel>> DeleteWorkspacePbiUser(Guid tenantId, string userIdentifier)
        {
            try
            {
                // userIdentifier comes from the route segment and is passed through unchanged.
                await _workspaceRoleAssignmentService.DeleteWorkspacePbiUser(tenantId, userIdentifier);
                // The anonymous object serializes to a JSON object with tenantId and
                // userIdentifier properties, because there is no model body to record.
                _telemetry.TrackTrace(MessageConstants.DELETE_WORKSPACE_USER, MessageConstants.DELETE_WORKSPACE_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(new {tenantId,userIdentifier}), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.DELETED_USER_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// This API is used to update pbi user for workspace
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="workspaceRoleAssignmentModel"></param>
        /// <response code="200">Updated Successfull</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPut("pbiUsers")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> UpdatePbiUser(Guid tenantId, WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel)
        {
            try
            {
                // tenantId comes from the route and the model from the body; the service receives
                // both.
                await _workspaceRoleAssignmentService.UpdateWorkspacePbiUser(tenantId, workspaceRoleAssignmentModel);
                // Both the tenant id and the model are wrapped together so that the trace records
                // the target tenant.
                _telemetry.TrackTrace(MessageConstants.PUT_WORKSPACE_USER, MessageConstants.PUT_WORKSPACE_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(new {tenantId,workspaceRoleAssignmentModel}), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.UPDATED_USER));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                // Any non-HTTP failure, including one thrown while writing telemetry, ends here as
                // a 500 with the exception message.
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

    }
}
