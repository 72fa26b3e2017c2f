/*
 * Serves read-only theme data for one tenant: the list of all its themes, and a single theme by
 * id. Both actions take the tenant and theme ids from the route and fetch from IThemeService.
 * After a successful call, each records a telemetry trace tied to the current request and returns
 * 200. Service HttpRequestExceptions keep their status code (500 when absent), and any other
 * exception becomes a 500.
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


namespace TELTARO.BIHub.API.Controllers;

[ApiController]
[ApiVersion("1.0")]
[Route("/tenants/{tenantId}/themes")]
[Authorize]
public class ThemeController : Controller
{
    private readonly ILogger _logger;
    private IThemeService _themeService;
    private readonly UtilityService _utilityService;
    private readonly ICustomTelemetry _telemetry;

    //constructor
    public ThemeController(ILogger<ThemeController> logger, IConfiguration config, IThemeService themeService, ICustomTelemetry itelemetry, UtilityService utilityService)
    {
        _logger = logger;
        _themeService = themeService;
        _telemetry = itelemetry;
        _utilityService = utilityService;
    }

    [HttpGet]
    [UserIdHeader]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<List<Theme>>> GetThemes([FromRoute] Guid tenantId)
    {
        try
        {
            // Themes are fetched by tenant alone, and the caller id is never passed to the
            // service.
            var themeDetail = await _themeService.GetThemes(tenantId);
            // Only the number of themes goes into the trace, keeping the payload small. A null
            // list would throw here and surface as a 500. The user id is passed as the raw header
            // string without Guid parsing, so a malformed id does not fail this action.
            _telemetry.TrackTrace(MessageConstants.GET_THEMES, MessageConstants.GET_THEMES_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { themeCount = themeDetail.Count }), _utilityService.GetUserId());
            return Ok(themeDetail);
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

    [HttpGet]
    [Route("{themeId}")]
    [UserIdHeader]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<Theme>> GetTheme([FromRoute] Guid tenantId, [FromRoute] Guid themeId)
    {
        try
        {
            var themeDetail = await _themeService.GetTheme(tenantId, themeId);
            // Unlike the list action, the full theme is serialized into the trace under the key
            // themeDetail.
            _telemetry.TrackTrace(MessageConstants.GET_THEME, MessageConstants.GET_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { themeDetail = themeDetail }), _utilityService.GetUserId());
            return Ok(themeDetail);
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
}
