using System.ComponentModel.DataAnnotations;
using System.Net;
using Asp.Versioning;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.AspNetCore.Mvc;
using static TELTARO.BIHub.API.Admin.Common.JsonResponseHandler;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// Controller class to interact with users
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("/users")]

    public class UserController : Controller
    {
        private readonly IUserService _userService;
        private readonly ILogger _logger;
        private readonly ICustomTelemetry _telemetry;

        /// <summary>
        /// All three dependencies are supplied by the container. The logger is stored as the
        /// non-generic ILogger, but its category is still UserController.
        /// </summary>
        public UserController(IUserService iuserService,
        ILogger<UserController> logger,
        ICustomTelemetry itelemetry)
        {
            _userService = iuserService;
            _logger = logger;
            _telemetry = itelemetry;
        }

        /// <summary>
        /// Method to get a user with its tenant and role
        /// </summary>
        /// <param name="userId">Unique identifier of the user</param>
        /// <param name="include">filter to perform selecting operation</param>
        /// <response code="200">User Details</response>
        /// <response code="404">Invalid User ID</response>
        /// <response code="401">Unauthorized Error Response</response>
        /// <response code="500">Internal server error</response>
        [HttpGet]
        [Route("{userId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(UserDetailView), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<dynamic>> GetUser(Guid userId, IncludeProps include = IncludeProps.none)
        {
            try
            {
                string? tenantAdminId = null;
                // Convert.ToString turns a missing item into an empty string, so both a missing
                // and an empty tenantAdminId reach the service as null. A non-null value means the
                // caller was identified upstream as a tenant admin, and the service receives that
                // id.
                tenantAdminId = string.IsNullOrEmpty(Convert.ToString(HttpContext.Items["tenantAdminId"])) ? null : Convert.ToString(HttpContext.Items["tenantAdminId"]);
                // The result is dynamic because its shape depends on include, so Ok serializes
                // whatever the service returns.
                dynamic user = await _userService.GetUser(userId, tenantAdminId, include);

                // Telemetry runs only after the service call has returned, so failed lookups are
                // never traced. The null-forgiving operators mean a missing RequestTelemetry
                // feature or object-id claim throws here and ends in the general catch as a 500.
                _telemetry.TrackTrace(MessageConstants.GET_USER, MessageConstants.GET_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(user),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value);

                return Ok(user);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // HttpRequestException.StatusCode is nullable. When the failure carries no HTTP
                // status, the response falls back to 500; otherwise the downstream status code is
                // passed through to the caller as an int.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }


        /// <summary>
        /// Method to get list of users with tenants, roles and assets
        /// </summary>
        /// <param name="pageNumber">Page number</param>
        /// <param name="pageSize">Number of users to fetch</param>
        /// <param name="include">filter to perform selecting operation</param>
        /// <param name="tenantId">Unique identifier of the tenant</param>
        /// <param name="roleId">Unique identifier of the role</param>
        /// <param name="orderBy">Sort criteria on Role/User/Tenant</param>
        /// <param name="assetId">Unique identifier of the asset</param>
        /// <param name="order">Ascending or Descending order</param>
        /// <response code="200">List of users</response>
        /// <response code="401">Unauthorized Error Response</response>
        /// <response code="500">Internal server error</response>
        [HttpGet]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(List<UserDetailView>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<UserDetails>> GetUsers(int pageNumber, int pageSize, Guid tenantId, Guid roleId, Guid assetId,
        IncludeProps include = IncludeProps.none, OrderByProps orderBy = OrderByProps.UserId, OrderProps order = OrderProps.ASC)
        {
            try
            {
                // The service takes its arguments in a different order from this action's
                // parameters, with include moved to third place. Keep the order aligned when
                // adding filters.
                UserDetails users = await _userService.GetUsers(pageNumber, pageSize, include, tenantId, roleId, assetId, orderBy, order);

                _telemetry.TrackTrace(MessageConstants.GET_USERS, MessageConstants.GET_USERS_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(new { users.TotalCount }),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value);

                return Ok(users);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }


        /// <summary>
        /// Method to map a user with a role and tenant
        /// </summary>
        /// <param name="user">User Mapping Request Body</param>
        /// <response code="200">Sucessfully mapped the user with tenant and role</response>
        /// <response code="404">Invalid User ID</response>
        /// <response code="400">BadRequest Error Response</response>
        /// <response code="401">Unauthorized Error Response</response>
        /// <response code="500">Internal server error</response>
        [HttpPost]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]

        public async Task<ActionResult<ResponseModel>> CreateUserTenantRoles([Required][FromBody] UserMappingView user)
        {
            try
            {
                List<TenantModel>? adminTenants = null;
                // The "as string" cast leaves adminTenants null when the item is absent or not a
                // string, and null is what CreateUser then receives.
                string? resultString = HttpContext.Items["adminTenants"] as string;
                if (resultString != null)
                {
                    // This uses System.Text.Json, whose default options match property names
                    // case-sensitively, so the stored JSON must use TenantModel's casing.
                    // Malformed JSON throws and is answered with 500 by the general catch.
                    adminTenants = System.Text.Json.JsonSerializer.Deserialize<List<TenantModel>>(resultString);
                }

                // The mapping request is passed unchanged together with the admin's tenant list.
                // Any check that the tenant is allowed happens inside the service.
                await _userService.CreateUser(user, adminTenants);

                // Tracing happens only after CreateUser completes without throwing.
                _telemetry.TrackTrace(MessageConstants.POST_USER, MessageConstants.POST_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(user),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value);

                // A null action name targets this same action, so the response is 201 Created with
                // a ResponseModel body built from the success message.
                return CreatedAtAction(null, CreatedResponse(MessageConstants.USER_CREATION_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));

            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }


        /// <summary>
        /// Method to delete a user with its tenant and role
        /// </summary>
        /// <param name="userId">Unique identifier of the user</param>
        /// <response code="200">User Deleted Successfully</response>
        /// <response code="400">BadRequest Error Response</response>
        /// <response code="401">Unauthorized Error Response</response>
        /// <response code="404">Invalid User ID</response>
        /// <response code="500">Internal server error</response>
        [HttpDelete]
        [Route("{userId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ResponseModel>> DeleteUser(Guid userId)
        {
            try
            {
                string? tenantAdminId = null;
                // Same normalisation as in GetUser: a missing or empty tenantAdminId item becomes
                // null before the delete is scoped.
                tenantAdminId = string.IsNullOrEmpty(Convert.ToString(HttpContext.Items["tenantAdminId"])) ? null : Convert.ToString(HttpContext.Items["tenantAdminId"]);
                await _userService.DeleteUser(userId, tenantAdminId);

                _telemetry.TrackTrace(MessageConstants.DELETE_USER, MessageConstants.DELETE_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(new { userId }),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value);

                // A successful delete returns 200 with a message body instead of 204.
                return Ok(OkResponse(MessageConstants.DELETED_USER_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }


        /// <summary>
        /// Method to assigning role to user with tenant and asset
        /// </summary>
        /// <param name="userId">Unique identifier of the user</param>
        /// <param name="tenantId">Unique identifier of the tenant</param>
        /// <param name="assets">Unique identifier list of the asset</param>
        /// <response code="200">Role Assigned Successfully</response>
        /// <response code="404">Invalid User ID</response>
        /// <response code="400">BadRequest Error Response</response>
        /// <response code="401">Unauthorized Error Response</response>
        /// <response code="500">Internal server error</response>
        [HttpPost]
        [Route("{userId}/roles/assign")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ResponseModel>> AssignRoleTenant(Guid userId, [Required] Guid tenantId,
        [Required][FromBody] List<RlsAssetView> assets)
        {
            try
            {
                // Both tenantId and the asset list are required and are forwarded as is. The
                // service decides what an empty asset list means.
                await _userService.AssignRoleTenant(userId, tenantId, assets);

                _telemetry.TrackTrace(MessageConstants.ASSIGN_USER, MessageConstants.ASSIGN_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(new { userId, tenantId, assets }),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value);

                // Returns 201 Created with the assignment success message, pointing back at this
                // action.
                return CreatedAtAction(null, CreatedResponse(MessageConstants.ASSETS_ASSIGN_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }


        /// <summary>
        /// Method to update the dynamic dataset id for a user
        /// </summary>
        /// <param name="requestBody">Asset identifier and Gen AI dataset identifier</param>
        /// <param name="userId">User identifier</param>
        /// <response code="200">Updating the asset</response>
        /// <response code="400">Bad Request Error Response</response>
        /// <response code="401">Unauthorized Error Response</response>
        /// <response code="404">Invalid User ID</response>
        /// <response code="500">Internal server error</response>
        [HttpPut]
        [Route("assets/userId/{userId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<AssetResponseModel>> UpdateDynamicDatasetIdForAsset([FromBody][Required] AssetUpdateRequestBody requestBody, [FromRoute][Required] Guid userId)
        {
            try
            {
                // The asset id and dataset id come from the body, while the user id comes from the
                // route.
                var assetresult = await _userService.UpdateDynamicDatasetIdForAsset(requestBody.AssetId, requestBody.DynamicDatasetId, userId);
                // Unlike the other actions, this call uses null-conditional access. A missing
                // RequestTelemetry feature gives a null id, and a missing claim passes null
                // instead of throwing.
                _telemetry.TrackTrace(MessageConstants.PUT_DYNAMIC_DATASET_ID, MessageConstants.UPDATE_ASSET_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()?.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(new { assetId = requestBody.AssetId, dynamicDatasetId = requestBody.DynamicDatasetId }),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)?.Value!);
                return Ok(assetresult);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }


        /// <summary>
        /// Method to delete the dynamic dataset id for a user
        /// </summary>
        /// <param name="assetId">Asset identifier</param>
        /// <param name="userId">User identifier</param>
        /// <response code="200">Successfully deletes the dynamic dataset id</response>
        /// <response code="404">Invalid User ID</response>
        /// <response code="500">Internal server error</response>
        [HttpDelete]
        [Route("assets/{assetId}/users/{userId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ResponseModel>> DeleteDynamicDatasetIdForAsset([Required][FromRoute] Guid assetId, [Required][FromRoute] Guid userId)
        {
            try
            {
                await _userService.DeleteDynamicDatasetIdForAsset(assetId, userId);
                // Same tolerant telemetry lookup as in UpdateDynamicDatasetIdForAsset: a missing
                // feature or claim does not turn a completed delete into an error.
                _telemetry.TrackTrace(MessageConstants.DELETE_DYNAMIC_DATASET_ID, MessageConstants.DELETE_DYNAMIC_DATASET_ID_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()?.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(new { assetId, userId }),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)?.Value!);
                return Ok(OkResponse(MessageConstants.DYNAMIC_DATASETID_DELETE_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }


        /// <summary>
        /// Method to removing role from user with tenant and asset
        /// </summary>
        /// <param name="userId">Unique identifier of the user</param>
        /// <param name="tenantId">Unique identifier of the tenant</param>
        /// <param name="assets">Unique identifier list of the asset</param>
        /// <response code="200">Role Removed Successfully</response>
        /// <response code="404">Invalid User ID</response>
        /// <response code="400">BadRequest Error Response</response>
        /// <response code="401">Unauthorized Error Response</response>
        /// <response code="500">Internal server error</response>
        [HttpDelete]
        [Route("{userId}/roles/revoke")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ResponseModel>> DepriveRoleTenant(Guid userId, [Required] Guid tenantId,
        [Required][FromBody] List<AssetView> assets)
        {
            try
            {
                // The revoke takes AssetView items, while the assign endpoint takes RlsAssetView,
                // so the two request bodies are not interchangeable.
                await _userService.DepriveRoleTenant(userId, tenantId, assets);

                // Uses the null-forgiving lookups, so the feature and claim must be present for a
                // successful revoke to return 200.
                _telemetry.TrackTrace(MessageConstants.REVOKE_USER, MessageConstants.REVOKE_USER_MESSAGE, null,
                HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                Newtonsoft.Json.JsonConvert.SerializeObject(new { userId, tenantId, assets }),
                User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value);

                return Ok(OkResponse(MessageConstants.ROLE_REVOKE_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonError(ex));
            }
        }
    }
}
