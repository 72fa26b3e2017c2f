/*
 * Exposes admin HTTP endpoints that create, read, update, delete, duplicate and tenant-assign
 * themes by forwarding each request to the injected theme service. Every action follows the same
 * sequence: await the service call, send a telemetry trace tagged with the request telemetry id
 * and the caller's object-id claim, then return 200. Because the trace is sent only after the
 * service call returns, failed requests are written to the logger but never traced. Errors are
 * turned into responses in two tiers: an HttpRequestException keeps its own status code when it
 * carries one, and anything else becomes 500.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// Because of ApiController, a [Required] parameter that fails model validation gets an
    /// automatic 400 before any action body runs, so the actions never see a missing body or route
    /// value.
    /// </summary>
    [ApiController]
    [Route("/themes")]
    [ApiVersion("1.0")]
    public class ThemeController : Controller
    {
        #region Private readonly variables
        /// <summary>
        /// All three dependencies are assigned once, by the constructor, from dependency injection,
        /// and no other member of this class reassigns them.
        /// </summary>
        private readonly ILogger _logger;
        private IThemeService _themeService;
        private readonly ICustomTelemetry _telemetry;
        #endregion

        #region Constructor
        /// <summary>
        /// The logger is typed to this controller, so its entries carry this controller's category.
        /// </summary>
        public ThemeController(ILogger<ThemeController> logger, IThemeService themeService, ICustomTelemetry itelemetry)
        {
            _logger = logger;
            _themeService = themeService;
            _telemetry = itelemetry;
        }
        #endregion

        #region GetThemes
        /// <summary>
        ///  GetThemes - use this method to retrieve all customized themes
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns>200 OK with collection of Theme</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<Theme>))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<List<Theme>>> GetThemes([FromQuery] Guid tenantId = new Guid())
        {
            // tenantId is optional, so omitting it from the query passes Guid.Empty to the service
            // unchanged.
            try
            {
                // The result must be non-null, because the trace reads its Count; a null list
                // would throw inside this try and surface as a 500.
                var tenantThemes = await _themeService.GetThemes(tenantId);
                // trace
                _telemetry.TrackTrace(MessageConstants.GET_THEMES, MessageConstants.GET_THEMES_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { ThemeCount = tenantThemes.Count }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

                // This return is reached only if the trace line succeeds. If the RequestTelemetry
                // feature or the object-id claim is missing, Get or FindFirst returns null, the
                // .Id or .Value access throws, and the client gets a 500 even though the service
                // call already succeeded.
                return Ok(tenantThemes);
            }
            catch (HttpRequestException httpRequestException)
            {
                // Only the message is logged, not the exception object, so no stack trace reaches
                // the log.
                _logger.LogError(httpRequestException.Message);
                // StatusCode on the exception is nullable; when it is set, the enum converts to
                // its numeric code (NotFound becomes 404), and when it is null the response falls
                // back to 500.
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                // Any other exception, including failures from the telemetry call after a
                // successful service call, ends here.
                _logger.LogError(exception.Message);
                // The body is built by JsonResponseHandler.JsonError from the exception, matching
                // the InternalServerErrorResponse declared for 500.
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion

        #region GetTheme
        /// <summary>
        /// GetTheme - use this method to retrieve a specific Custom theme
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="themeId"></param>
        /// <returns>200 OK with Theme details.</returns>
        /// <response code="200">Success</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Route("{themeId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Theme))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<Theme>> GetTheme([FromQuery] Guid tenantId, [FromRoute][Required] Guid themeId)
        {
            // tenantId is not marked required, so an omitted query value reaches the service as
            // Guid.Empty.
            try
            {
                // The documented 404 can only come from the service throwing an
                // HttpRequestException with that status, because the action itself returns only
                // 200 or an exception-derived code.
                var theme = await _themeService.GetTheme(tenantId, themeId);
                // trace
                _telemetry.TrackTrace(MessageConstants.GET_THEME, MessageConstants.GET_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(theme), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

                // The whole theme is serialized into the trace before this return, so large themes
                // make equally large trace payloads.
                return Ok(theme);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion

        #region CreateTheme
        /// <summary>
        /// Create theme - POST
        /// </summary>
        /// <param name="requestBody"></param>
        /// <returns>200 OK with Body</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Theme))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<Theme>> CreateTheme([FromBody][Required] ThemeRequestBody requestBody)
        {
            // Creation answers 200 with the created theme rather than 201.
            try
            {
                // The request body is forwarded unchanged; any field checks beyond [Required] on
                // the body as a whole are left to the service or model annotations.
                var theme = await _themeService.CreateTheme(requestBody);
                // trace
                _telemetry.TrackTrace(MessageConstants.POST_THEME, MessageConstants.POST_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(theme), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // The created theme returned by the service is also the object serialized into the
                // trace.
                return Ok(theme);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion

        #region UpdateTheme
        /// <summary>
        /// Update theme - PUT
        /// </summary>
        /// <param name="requestBody"></param>
        /// <param name="themeId"></param>
        /// <returns>200 OK with Body</returns>
        /// <response code="200">Success</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPut]
        [Route("{themeId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Theme))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<Theme>> UpdateTheme([FromBody][Required] ThemeUpdateRequestBody requestBody, [FromRoute][Required] Guid themeId)
        {
            // themeId comes from the route and the update fields from the body; the body carries
            // no id of its own that this code uses.
            try
            {
                // The service takes the id first and the body second, the reverse of this action's
                // parameter order.
                var theme = await _themeService.UpdateTheme(themeId, requestBody);
                // trace
                _telemetry.TrackTrace(MessageConstants.PUT_THEME, MessageConstants.PUT_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(theme), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // The returned theme is what the service produced after the update, not the
                // request body echoed back.
                return Ok(theme);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion

        #region DeleteTheme
        /// <summary>
        /// Delete Theme - DELETE
        /// </summary>
        /// <param name="themeId"></param>
        /// <returns>200 OK with Content</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal Server Error</response>
        [HttpDelete]
        [Route("{themeId}")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> DeleteTheme([FromRoute][Required] Guid themeId)
        {
            try
            {
                // The service returns nothing here, so only the route id is recorded in the trace.
                await _themeService.DeleteTheme(themeId);
                // trace
                _telemetry.TrackTrace(MessageConstants.DELETE_THEME, MessageConstants.DELETE_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { Theme_Id = themeId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

                // The success body is a fixed message wrapped by JsonResponseHandler.OkResponse,
                // not the deleted theme.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.THEME_DELETION_SUCCESS));
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion

        #region AssignTheme
        /// <summary>
        /// Assign Theme - POST
        /// </summary>
        /// <param name="themeIds"></param>
        /// <param name="tenantId"></param>
        /// <returns>200 OK with Content</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("/tenants/{tenantId}/themes/assign")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> AssignTheme([FromRoute] Guid tenantId, [FromBody][Required] List<Guid> themeIds)
        {
            // The route begins with '/', so it ignores the controller's '/themes' prefix and
            // resolves to /tenants/{tenantId}/themes/assign.
            try
            {
                // The body is a JSON array of theme ids; [Required] rejects only a null array, so
                // an empty list still reaches the service.
                await _themeService.AssignThemeToTenant(tenantId, themeIds);
                // trace
                _telemetry.TrackTrace(MessageConstants.ASSIGN_THEME, MessageConstants.ASSIGN_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { Theme_Ids = themeIds }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

                // The fixed success message is returned whether the list held one id or many.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.TENANT_THEME_ASSIGNMENT_SUCCESSFUL));
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion

        #region UnassignTheme
        /// <summary>
        /// Unassign Theme - POST
        /// </summary>
        /// <param name="themeIds"></param>
        /// <param name="tenantId"></param>
        /// <returns>200 OK with Content</returns>
        /// <response code="200">Success</response>
        /// <response code="500">Internal Server Error</response> 
        [HttpPost("/tenants/{tenantId}/themes/unassign")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> UnassignTheme([FromRoute] Guid tenantId, [FromBody][Required] List<Guid> themeIds)
        {
            // As with assign, the absolute route sits outside '/themes'; the endpoint is
            // /tenants/{tenantId}/themes/unassign.
            try
            {
                // The id list is passed as received; an empty list passes [Required] and reaches
                // the service.
                await _themeService.UnassignThemesFromTenant(tenantId, themeIds);
                // trace
                _telemetry.TrackTrace(MessageConstants.UNASSIGN_THEME, MessageConstants.UNASSIGN_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { Theme_Ids = themeIds }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

                return Ok(JsonResponseHandler.OkResponse(MessageConstants.TENANT_THEME_UNASSIGNMENT_SUCCESSFUL));
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion

        #region DuplicateTheme
        /// <summary>
        /// Duplicate Theme - POST
        /// </summary>
        /// <param name="name"></param>
        /// <param name="themeId"></param>
        /// <returns>200 OK with Custom Theme object</returns>
        /// <response code="200">Success</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost]
        [Route("{themeId}/duplicate")]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<Theme>> DuplicateTheme([FromRoute] Guid themeId, [FromQuery][Required] string name)
        {
            // name is a required query value, so a missing or empty name produces an automatic 400
            // before this point.
            try
            {
                // Only the source id and the new name are passed; the service returns the new
                // theme.
                var theme = await _themeService.DuplicateTheme(themeId, name);
                // trace
                _telemetry.TrackTrace(MessageConstants.DUPLICATE_THEME, MessageConstants.DUPLICATE_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { Theme_Id = themeId, Name = name }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

                // The trace records the source id and requested name, while the response carries
                // the theme the service returned.
                return Ok(theme);
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                return StatusCode(Convert.ToInt32(httpRequestException.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpRequestException));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
        #endregion
    }
}
