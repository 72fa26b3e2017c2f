/*
 * Exposes role list, create, edit and delete operations at /roles, API version 1.0, by passing
 * each request to the injected role service. Each action follows the same order: call the service,
 * write a telemetry trace tagged with the Application Insights request id and the caller's
 * object-id claim, then return the result. Because the trace runs inside the same try block, an
 * exception while building it reaches the same handlers as a service failure. An
 * HttpRequestException keeps its own status code when it has one, and any other exception becomes
 * a 500 with a JSON error body.
 */
using Microsoft.AspNetCore.Mvc;
using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.Extensions.Logging;
using System.Net;
using TELTARO.BIHub.API.Admin.Models;
using TELTARO.BIHub.API.Admin.Common;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Asp.Versioning;
using Newtonsoft.Json;
namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// ApiController makes attribute routing required and rejects request bodies that fail model
    /// binding or validation with an automatic 400 before an action runs.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("/roles")]
    public class RoleController : Controller
    {
        /// <summary>
        /// Set once by the constructor from dependency injection and only read afterwards.
        /// </summary>
        private readonly IRoleService _roleService;
        private readonly ILogger _logger;
        private readonly ICustomTelemetry _telemetry;

        /// <summary>
        /// Public constructor to instantiate Role controller object
        /// </summary>
        public RoleController(IRoleService iroleService, ILogger<RoleController> logger, ICustomTelemetry itelemetry)
        {
            // The constructor stores the injected instances as given and does no null checks.
            _roleService = iroleService;
            _logger = logger;
            _telemetry = itelemetry;
        }

        /// <summary>
        /// API to GetRoles  
        /// </summary>
        [MapToApiVersion(1)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<RoleModel>))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(UnauthorizedErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        [HttpGet]
        public async Task<ActionResult<List<RoleModel>>> GetRoles()
        {
            try
            {
                // The role list is returned to the client unchanged; the service decides its order
                // and contents.
                var res = await _roleService.GetRoles();
                // Only the number of roles is sent to telemetry, for example {"ListOfRoles":3},
                // and not the roles themselves. The RequestTelemetry feature and the object-id
                // claim must both be present, because dereferencing either when missing throws and
                // the client gets a 500 instead of the list.
                _telemetry.TrackTrace(MessageConstants.GET_ROLES, MessageConstants.GET_ROLES_MESSAGE, null,
                    HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { ListOfRoles = res.Count }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(res);
            }
            catch (HttpRequestException exp)
            {
                _logger.LogError(exp.Message);
                // exp.StatusCode is nullable. A response status such as 404 is passed through as
                // 404, while an exception with no status, such as a connection failure, falls back
                // to 500.
                return StatusCode(Convert.ToInt32(exp.StatusCode ?? HttpStatusCode.InternalServerError),
                    JsonResponseHandler.JsonError(exp));
            }
            catch (Exception e)
            {
                // Any exception that is not an HttpRequestException, including ones thrown while
                // writing telemetry, ends here and always maps to 500.
                _logger.LogError(e.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError,
                    JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// API to CreateRoles    
        /// </summary>
        /// <param name="newRole">New role to be created</param>
        [MapToApiVersion(1)]
        [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(RoleModel))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        [HttpPost]
        public async Task<ActionResult<RoleModel>> AddRole(RoleView newRole)
        {
            try
            {
                RoleModel savedRole = await _roleService.AddRole(newRole);
                // The full request body is serialized into the trace, not the saved role, so
                // fields the service sets are not recorded.
                _telemetry.TrackTrace(MessageConstants.POST_ROLE, MessageConstants.POST_ROLE_MESSAGE, null,
                    HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(newRole), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // With a null action name the Location header is generated for this same action,
                // so it points at /roles and not at the new role's id.
                return CreatedAtAction(null, savedRole);

            }
            catch (HttpRequestException exp)
            {
                _logger.LogError(exp.Message);
                return StatusCode(Convert.ToInt32(exp.StatusCode ?? HttpStatusCode.InternalServerError),
                    JsonResponseHandler.JsonError(exp));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError,
                    JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// API to EditRole   
        /// </summary>
        /// <param name="existingRole">The existing role to be edited</param>
        /// <param name="roleId">The Id of the role</param>
        [MapToApiVersion(1)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(RoleModel))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        [HttpPut]
        [Route("{roleId}")]
        public async Task<ActionResult<RoleModel>> EditRole(RoleView existingRole, Guid roleId)
        {
            try
            {
                // roleId comes from the route segment and existingRole from the request body. A
                // roleId that is not a valid Guid fails route binding before this line runs.
                RoleModel savedRole = await _roleService.EditRole(existingRole, roleId);
                // The trace records the submitted changes, not the roleId, so the edited role's id
                // does not appear in the payload.
                _telemetry.TrackTrace(MessageConstants.PUT_ROLE, MessageConstants.PUT_ROLE_MESSAGE, null,
                    HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(existingRole), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(savedRole);
            }
            catch (HttpRequestException exp)
            {
                _logger.LogError(exp.Message);
                return StatusCode(Convert.ToInt32(exp.StatusCode ?? HttpStatusCode.InternalServerError),
                    JsonResponseHandler.JsonError(exp));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError,
                    JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// API to delete the roleDetails 
        /// </summary>
        /// <param name="roleId">The Id of the role to be deleted</param>
        [MapToApiVersion(1)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        [HttpDelete]
        [Route("{roleId}")]
        public async Task<ActionResult<ResponseModel>> DeleteRole(Guid roleId)
        {
            try
            {
                // The service returns nothing here, so a missing role can only be reported by an
                // exception, which the handlers below turn into a status code.
                await _roleService.DeleteRole(roleId);
                // The deleted id goes into the trace as an anonymous object, for example
                // {"deletedRoleId":"..."}.
                _telemetry.TrackTrace(MessageConstants.DELETE_ROLE, MessageConstants.DELETE_ROLE_MESSAGE, null,
                    HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { deletedRoleId = roleId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // Success returns 200 with a message body instead of 204, so clients always get a
                // JSON response.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.ROLE_DELETION_SUCCESS));
            }
            catch (HttpRequestException exp)
            {
                _logger.LogError(exp.Message);
                return StatusCode(Convert.ToInt32(exp.StatusCode ?? HttpStatusCode.InternalServerError),
                    JsonResponseHandler.JsonError(exp));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError,
                    JsonResponseHandler.JsonError(e));
            }
        }

    }
}
