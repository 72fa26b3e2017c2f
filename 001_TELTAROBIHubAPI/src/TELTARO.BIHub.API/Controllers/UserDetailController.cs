/*
 * Returns the calling user's details and updates that user's preferences. The caller is identified
 * only by the user id that UtilityService supplies, never by a route value. Both actions parse
 * that id as a Guid, call IUserDetailService, trace the result with the request's telemetry id and
 * return it with 200. Errors are mapped the same way as in the other controllers here.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Service;
using TELTARO.BIHub.API.Swagger;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace TELTARO.BIHub.API.Controllers;

/// <summary>
/// No controller-level route is declared, so each action's template is its whole path, for example
/// /userDetail.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Authorize]
public class UserDetailController : Controller
{
    private readonly IUserDetailService _userDetailService;
    private readonly UtilityService _utilityService;
    readonly private ILogger _logger;
    private readonly ICustomTelemetry _telemetry;
    /// <summary>
    /// Set at the start of each action and read only within it. ASP.NET Core creates a controller
    /// per request by default, so the value is not shared between requests.
    /// </summary>
    private string userId;


    #region Constructor
    public UserDetailController(IUserDetailService iuserDetailService, ILogger<UserDetailController> logger, IConfiguration config, ICustomTelemetry itelemetry, UtilityService utilityService)
    {
        _userDetailService = iuserDetailService;
        _logger = logger;
        _telemetry = itelemetry;
        _utilityService = utilityService;
    }

    #endregion

    #region Method
    [HttpGet("userDetail")]
    [UserIdHeader]
    [MapToApiVersion(1)]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(UserDetailView))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(UnauthorizedErrorResponse))]
    [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(ForbiddenErrorResponse))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<UserDetailView>> GetUser()
    {
        try
        {
            // The id is stored before parsing so the telemetry call below can log the same string.
            userId = _utilityService.GetUserId();
            // A missing or non-GUID id makes Guid.Parse throw, which the general catch turns into
            // a 500.
            var userDetail = await _userDetailService.GetUser(Guid.Parse(userId));
            // The full user detail is serialized into the trace payload.
            _telemetry.TrackTrace(MessageConstants.GET_USER_DETAILS, MessageConstants.GET_USER_DETAILS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(userDetail), Convert.ToString(userId));
            return Ok(userDetail);
        }
        catch (HttpRequestException httpex)
        {
            _logger.LogError(httpex.Message);
            return StatusCode(Convert.ToInt32(httpex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpex));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
        }
    }


    /// <summary>
    /// The "me" segment is literal; whose preferences change is decided by the user id header, not
    /// the path.
    /// </summary>
    [HttpPatch("users/me/preferences")]
    [UserIdHeader]
    [MapToApiVersion(1)]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<UserPreferenceView>> UpdateUserPreference([FromBody, Required] UserPreferenceUpdateRequest request)
    {
        try
        {
            userId = _utilityService.GetUserId();
            // The service returns the resulting preference view, which is both traced and sent
            // back to the caller.
            var response = await _userDetailService.UpdateUserPreferences(Guid.Parse(userId), request);
            _telemetry.TrackTrace(MessageConstants.UPDATE_USER_PREFERENCE, MessageConstants.UPDATE_USER_PREFERENCE_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(response), Convert.ToString(userId));
            return Ok(response);
        }
        catch (HttpRequestException httpex)
        {
            _logger.LogError(httpex.Message);
            return StatusCode(Convert.ToInt32(httpex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpex));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
        }
    }

    #endregion
}
