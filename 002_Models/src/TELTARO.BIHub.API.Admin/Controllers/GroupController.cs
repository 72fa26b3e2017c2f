/*
 * Exposes HTTP endpoints for managing groups: listing, reading, creating, updating and deleting
 * them, and adding, listing, changing or removing the users and assets linked to a group. Every
 * action follows the same pattern: it awaits one IGroupService call, records a trace through
 * ICustomTelemetry, and wraps the service result or a fixed success message in the response.
 * Tracing runs only after the service call returns, so a failed operation leaves no trace from
 * this controller. Failures are logged and turned into a JSON error body by
 * JsonResponseHandler.JsonError. The controller keeps no state between requests beyond the three
 * injected services.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Runtime.InteropServices;
using Asp.Versioning;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using CommonModel = TELTARO.BIHub.API.Admin.Models;
using Microsoft.AspNetCore.Mvc;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// ApiController makes binding problems, such as a missing [Required] body, return 400 before
    /// an action runs. Routes start with "/", so each template is absolute: the tenant-scoped and
    /// the group-only paths sit side by side with no shared prefix.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    public class GroupController : Controller
    {
        /// <summary>
        /// Performs every group, user and asset operation; the controller itself does no data work.
        /// </summary>
        private readonly IGroupService _groupService;
        /// <summary>
        /// Receives only the exception message on failure, not the stack trace.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Receives one trace per successful action, keyed by a constant pair from
        /// MessageConstants.
        /// </summary>
        private readonly ICustomTelemetry _telemetry;

        /// <summary>
        /// All three dependencies come from dependency injection; the logger is typed to this
        /// controller so its entries carry the controller's category.
        /// </summary>
        public GroupController(IGroupService groupService, ILogger<GroupController> logger, ICustomTelemetry telemetry)
        {
            _groupService = groupService;
            _logger = logger;
            _telemetry = telemetry;
        }

        /// <summary>
        /// Lists the groups of one tenant; an unparseable tenantId fails route binding before this
        /// method runs.
        /// </summary>
        [HttpGet("/tenants/{tenantId}/groups")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<CommonModel.GroupModel>))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<List<CommonModel.GroupModel>>> GetGroups(Guid tenantId)
        {
            try
            {
                // The returned list goes back unchanged, so an empty list becomes a 200 with an
                // empty JSON array.
                var groups = await _groupService.GetGroups(tenantId);
                // The trace takes the Application Insights request telemetry id from the request
                // features and the value of the object-id claim from the caller's token, so both
                // must be present on the request.
                _telemetry.TrackTrace(MessageConstants.GET_GROUPS, MessageConstants.GET_GROUPS_MESSAGE,null,HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(groups);
            }
            catch (HttpRequestException e)
            {
                // The catch order matters: C# needs the more specific HttpRequestException before
                // the general Exception, which catches everything else.
                _logger.LogError(e.Message);
                // A downstream status is passed through to the client, so a 404 from the service's
                // HTTP call becomes a 404 here; when the exception carries no status, as with a
                // connection failure, the fallback gives 500.
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                // Any failure that is not an HttpRequestException becomes 500, whatever its type.
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Reads one group by tenant and group id; whatever the service returns is sent back with
        /// 200.
        /// </summary>
        [HttpGet("/tenants/{tenantId}/groups/{groupId}")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.GroupModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.GroupModel>> GetGroup(Guid tenantId, Guid groupId)
        {
            try
            {
                // Any not-found case surfaces here only if the service throws.
                var group = await _groupService.GetGroup(tenantId, groupId);
                _telemetry.TrackTrace(MessageConstants.GET_GROUP, MessageConstants.GET_GROUP_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(group);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Creates a group in a tenant from the request body and answers 201 on success.
        /// </summary>
        [HttpPost("/tenants/{tenantId}/groups")]
        [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(CommonModel.GroupModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.GroupModel>> CreateGroup(Guid tenantId, CommonModel.GroupCreateRequest group)
        {
            try
            {
                // The create request goes to the service unchanged, so any validation beyond model
                // binding happens there.
                var newGroup = await _groupService.CreateGroup(tenantId, group);
                _telemetry.TrackTrace(MessageConstants.POST_GROUP, MessageConstants.POST_GROUP_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // A null action name points CreatedAtAction at this action when it builds the
                // Location header, and the new group is sent as the body.
                return CreatedAtAction(null, newGroup);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Replaces a group's details; tenant and group ids come from the route and the changes
        /// come from the body.
        /// </summary>
        [HttpPut("/tenants/{tenantId}/groups/{groupId}")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.GroupModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.GroupModel>> UpdateGroup(Guid tenantId, Guid groupId, CommonModel.GroupUpdateRequest group)
        {
            try
            {
                // The updated group returned by the service is sent back with 200 rather than 204.
                var updatedGroup = await _groupService.UpdateGroup(tenantId, groupId, group);
                _telemetry.TrackTrace(MessageConstants.PUT_GROUP, MessageConstants.PUT_GROUP_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(updatedGroup);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Deletes a group by its id alone; this route has no tenant segment, so the service gets
        /// no tenant id.
        /// </summary>
        [HttpDelete("/groups/{groupId}")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.ResponseModel>> DeleteGroup(Guid groupId)
        {
            try
            {
                // The service call returns no value; success is taken to mean it did not throw.
                await _groupService.DeleteGroup(groupId);
                _telemetry.TrackTrace(MessageConstants.DELETE_GROUP, MessageConstants.DELETE_GROUP_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // The body is a fixed message built by JsonResponseHandler.OkResponse, not the
                // deleted group.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.GROUP_DELETION_SUCCESS));
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Returns the ids of the users in a group, as a plain list of Guids.
        /// </summary>
        [HttpGet("/groups/{groupId}/users")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<Guid>))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<List<Guid>>> GetGroupUsers(Guid groupId)
        {
            try
            {
                // The user ids from the service are sent back as they come, with no paging or
                // filtering here.
                var groupUsers = await _groupService.GetGroupUsers(groupId);
                _telemetry.TrackTrace(MessageConstants.GET_GROUP_USERS, MessageConstants.GET_GROUP_USERS_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(groupUsers);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Adds a batch of users to a group in one call; the body is a JSON array of user ids.
        /// </summary>
        [HttpPost("/tenants/{tenantId}/groups/{groupId}/users")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.UserGroupResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.UserGroupResponse>> AddUsersToGroup(Guid tenantId, Guid groupId, [Required][FromBody] List<Guid> users)
        {
            try
            {
                // The service result describes the outcome of the batch and is returned as-is with
                // 200.
                var groupUsers = await _groupService.AddUsersToGroup(tenantId, groupId, users);
                _telemetry.TrackTrace(MessageConstants.POST_GROUP_USERS, MessageConstants.POST_GROUP_USERS_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(groupUsers);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Removes a batch of users from a group; like the other DELETE routes here it reads a JSON
        /// body and needs no tenant id.
        /// </summary>
        [HttpDelete("/groups/{groupId}/users")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.ResponseModel>> RemoveUsersFromGroup(Guid groupId, [Required] [FromBody] List<Guid> users)
        {
            try
            {
                // Ids that are not in the group are handled by the service; this action adds no
                // check of its own.
                await _groupService.RemoveUsersFromGroup(groupId, users);
                _telemetry.TrackTrace(MessageConstants.DELETE_GROUP_USERS, MessageConstants.DELETE_GROUP_USERS_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // The success body is a fixed bulk-removal message, sent whether the list held one
                // id or many.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.BULK_GROUP_USER_REMOVE_SUCCESS));
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Lists the asset links of a group as AssetGroup records.
        /// </summary>
        [HttpGet("/groups/{groupId}/assets")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<CommonModel.AssetGroup>))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<List<CommonModel.AssetGroup>>> GetGroupAssets(Guid groupId)
        {
            try
            {
                // The assets from the service are returned unchanged with 200.
                var groupAssets = await _groupService.GetGroupAssets(groupId);
                _telemetry.TrackTrace(MessageConstants.GET_GROUP_ASSETS, MessageConstants.GET_GROUP_ASSETS_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(groupAssets);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Links several assets to a group; each AssetRoleType entry in the body pairs an asset
        /// with its role details.
        /// </summary>
        [HttpPost("/tenants/{tenantId}/groups/{groupId}/assets")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.AssetGroupResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.AssetGroupResponse>> AddAssetsToGroup(Guid tenantId, Guid groupId, [Required] [FromBody] List<CommonModel.AssetRoleType> assets)
        {
            try
            {
                // The tenant id from the route goes to the service along with the group id and the
                // asset list.
                var groupAssets = await _groupService.AddAssetsToGroup(tenantId, groupId, assets);
                _telemetry.TrackTrace(MessageConstants.POST_GROUP_ASSETS, MessageConstants.POST_GROUP_ASSETS_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(groupAssets);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Changes how one asset is linked to a group: roleId comes from the query string and the
        /// RLS role names from the body.
        /// </summary>
        [HttpPatch("/tenants/{tenantId}/groups/{groupId}/assets/{assetId}")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.ResponseModel>> UpdateAssetsFromGroup(Guid tenantId, Guid groupId, Guid assetId, [Optional] [FromQuery] Guid roleId, [Optional] [FromBody] List<string>? rlsRoles)
        {
            try
            {
                // The service method name differs from this action's name; the route and this
                // method are what clients see.
                await _groupService.UpdateAssetDetailsOfGroup(tenantId, groupId, assetId, roleId, rlsRoles);
                _telemetry.TrackTrace(MessageConstants.UPDATE_GROUP_ASSETS, MessageConstants.UPDATE_GROUP_ASSETS_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // The answer is a fixed access-update message, not the changed asset record.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.UPDATE_GROUP_ASSET_ACCESS_SUCCESS));
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Removes several assets from a group; the body is a JSON array of asset ids.
        /// </summary>
        [HttpDelete("/groups/{groupId}/assets")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CommonModel.ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<CommonModel.ResponseModel>> RemoveAssetsFromGroup(Guid groupId, [Required] [FromBody] List<Guid> assets)
        {
            try
            {
                // The asset ids pass straight to the service, which handles duplicates or ids not
                // linked to the group.
                await _groupService.RemoveAssetsFromGroup(groupId, assets);
                _telemetry.TrackTrace(MessageConstants.DELETE_GROUP_ASSETS, MessageConstants.DELETE_GROUP_ASSETS_MESSAGE, null, HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // The success message is the same for any number of removed assets.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.BULK_GROUP_ASSET_REMOVE_SUCCESS));
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                // As in every action, unexpected exceptions give 500 and only their message is
                // logged.
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }
    }
}
