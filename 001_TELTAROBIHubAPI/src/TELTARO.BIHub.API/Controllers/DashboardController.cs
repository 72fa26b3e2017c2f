/*
 * Serves the signed-in user's dashboards through versioned HTTP endpoints that list them, fetch
 * one by id and delete one. Each action first reads the caller's id from UtilityService. The list
 * and delete actions also look up the user's default tenant through IUserDetailService before they
 * call IDashboardService. After the service call, each action writes an Application Insights trace
 * linked to the current request id and then returns 200. Errors are handled the same way
 * everywhere: an HttpRequestException keeps its status code, any other exception becomes 500, and
 * both return a JSON error body.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Swagger;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;



namespace TELTARO.BIHub.API.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller and maps to API version 1.0 under /dashboards.
    /// Because of [ApiController], a dashboardId route value that cannot bind to a Guid fails model
    /// validation and returns 400 before the action body runs.
    /// </summary>
    [ApiController, ApiVersion("1.0"), Authorize, Route("/dashboards")]
    public class DashboardController : Controller
    {

        private readonly IDashboardService _dashboardService;
        private readonly UtilityService _utilityService;
        private readonly ILogger _logger;
        /// <summary>
        /// Each action sets this at its start from UtilityService and reuses it in the same action
        /// for the service call and the telemetry user field. It is not readonly because it is
        /// assigned inside the actions, not in the constructor.
        /// </summary>
        private string userId;
        private readonly ICustomTelemetry _telemetry;
        private readonly IUserDetailService _userDetailService;

        public DashboardController(ILogger<DashboardController> logger, IDashboardService dashboardService, ICustomTelemetry itelemetry, IUserDetailService userDetailService, UtilityService utilityService)
        {
            _logger = logger;
            _dashboardService = dashboardService;
            _telemetry = itelemetry;
            _userDetailService = userDetailService;
            _utilityService = utilityService;
        }

        /// <summary>
        /// Get all Dashboards corresponding to a User from the Azure SQL database
        /// </summary>
        /// <returns>
        /// A List of Dashboards
        /// </returns>
        /// <response code="200">A list of dashboards</response>
        /// <response code="400">Bad Request</response>
        /// <response code="404">Not Found</response>
        /// <response code="403">Forbidden</response>
        /// <response code="500">Internal Server Error</response> 
        [HttpGet]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ReportsFromDb>> GetDashboards()
        {
            try
            {
                // Guid.Parse throws FormatException when the id is not a GUID string. That
                // exception goes to the general catch and the caller gets a 500.
                userId = _utilityService.GetUserId();
                var userPreferences = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                // The cast to a non-nullable Guid throws when DefaultTenant is null, and a null
                // preferences object throws on the member access. Either way the request ends as a
                // 500.
                Guid defaultTenantId = (Guid)userPreferences.DefaultTenant;

                // The list is filtered by both the default tenant and the user, so the tenant
                // lookup above has to finish first.
                List<ReportsFromDb> reports = await _dashboardService.FetchDashboardsFromDb(defaultTenantId, Guid.Parse(userId));
                // The trace records only the count, for example {"count":3} for three dashboards,
                // not the dashboards themselves. The trace call is inside the try, so if it
                // throws, the caller gets a 500 even though the fetch succeeded.
                _telemetry.TrackTrace(MessageConstants.GET_DASHBOARDS, MessageConstants.GET_DASHBOARDS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { count = reports.Count }), Convert.ToString(userId));
                return Ok(reports);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                // e.StatusCode is null when the failure did not come from an HTTP response, and
                // then 500 is used. Otherwise the code passes straight through, so
                // HttpStatusCode.NotFound becomes 404. C# rejects a general catch placed before a
                // more specific one, so this catch has to stay above it.
                return StatusCode(Convert.ToInt32(e.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                // Every other exception, including the parse and cast failures above, becomes a
                // 500 with the error in the JSON body.
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Get details of a specific Dashboard referenced by Id from the Azure SQL database
        /// </summary>
        /// <returns>
        /// Details of a Single Dashboard referenced by Id
        /// </returns>
        /// <response code="200">Details of a single dashboard</response>
        /// <response code="400">Bad Request</response>
        /// <response code="404">Not Found</response>
        /// <response code="403">Forbidden</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet, Route("{dashboardId}")]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ReportsFromDb>> GetDashboard([Required] Guid dashboardId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                // Unlike the list and delete actions, this action does no tenant lookup. The
                // service gets only the user id and the dashboard id.
                var dashboard = await _dashboardService.FetchDashboardFromDb(Guid.Parse(userId), dashboardId);
                // The whole returned dashboard is serialized into the trace, so the trace's size
                // follows the dashboard's size.
                _telemetry.TrackTrace(MessageConstants.GET_DASHBOARD, MessageConstants.GET_DASHBOARD_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(dashboard), Convert.ToString(userId));
                return Ok(dashboard);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Detele a specific dashboard using Id from the Azure SQL database
        /// </summary>
        /// <param name="dashboardId"> The Dashboard Id </param> 
        /// <returns>
        /// Response code
        /// </returns>
        /// <response code="200">Dashboard for the given Id successfully deleted from the database</response>
        /// <response code="400">Bad Request</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpDelete, Route("{dashboardId}")]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ResponseModel>> DeleteDashboard([Required][FromRoute] Guid dashboardId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                var userPreferences = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                // The delete is filtered by user, dashboard and default tenant together, so this
                // cast has to succeed before anything is removed.
                Guid defaultTenantId = (Guid)userPreferences.DefaultTenant;
                await _dashboardService.DeleteDashboard(Guid.Parse(userId), dashboardId, defaultTenantId);
                // Only the id is recorded, serialized as {"dashboardId":"..."}. This runs after
                // the delete has returned, so a telemetry failure here reports 500 even though the
                // delete already completed.
                _telemetry.TrackTrace(MessageConstants.DELETE_DASHBOARD, MessageConstants.DELETE_DASHBOARD_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { dashboardId }), Convert.ToString(userId));
                // Returns 200 with a body that JsonResponseHandler builds from the success
                // message, not the deleted dashboard.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.DASHBOARD_DELETION_SUCCESS));
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                return StatusCode(Convert.ToInt32(e.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }
        
    }
}
