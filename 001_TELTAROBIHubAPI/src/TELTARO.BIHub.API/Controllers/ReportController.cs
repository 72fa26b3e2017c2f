/*
 * Exposes report endpoints that read, clone, import and delete Power BI reports for the calling
 * user. Each action reads the caller's id from UtilityService. Every action except GetReport then
 * loads that user's preferences to find the default tenant. The action hands the ids to
 * IReportService and records a telemetry trace tied to the current request's Application Insights
 * id. Every action maps failures the same way: an HttpRequestException keeps its own status code,
 * or falls back to 500, and any other exception becomes 500, each with a JSON error body.
 */
using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Services;
using TELTARO.BIHub.API.Swagger;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.PowerBI.Api.Models;
using Newtonsoft.Json;

namespace TELTARO.BIHub.API.Controllers
{
    /// <summary>
    /// Exposes URIs specifically tied to Power BI reports.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Authorize]
    [Route("/reports")]
    public class ReportController : Controller
    {
        /// <summary>
        /// Report operations run through this service; the controller only resolves the user and
        /// tenant and shapes the HTTP response.
        /// </summary>
        private readonly IReportService _reportService;
        private readonly UtilityService _utilityService;
        private readonly ILogger _logger;
        /// <summary>
        /// Each action overwrites this at its start and reads it again in the same action for the
        /// telemetry user argument.
        /// </summary>
        private string userId;
        private readonly ICustomTelemetry _telemetry;
        private readonly IUserDetailService _userDetailService;

        public ReportController(IReportService reportService, ILogger<ReportController> logger, ICustomTelemetry itelemetry, IConfiguration config, IUserDetailService userDetailService, UtilityService utilityService)
        {
            _reportService = reportService;
            _logger = logger;
            _telemetry = itelemetry;
            _userDetailService = userDetailService;
            _utilityService = utilityService;
        }

        /// <summary>
        ///   Returns all shared reports available to the user. Note, that currently
        ///   this operation is not paginated, any all reports are returned.
        ///   Confirms to user tenant.
        /// </summary>
        [HttpGet]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<List<ReportsFromDb>>> GetReports(ReportTypeEnum type)
        {
            try
            {
                // GetUserId yields a string, so Guid.Parse below throws if it is null or not a
                // GUID, and the general catch turns that into a 500.
                userId = _utilityService.GetUserId();
                var userPreference = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                // DefaultTenant is nullable, so a user with no default tenant makes .Value throw
                // InvalidOperationException, which ends as a 500 rather than an empty list.
                Guid tenantId = userPreference.DefaultTenant.Value;
                // The enum is passed by its member name, since ToString on an enum value returns
                // the name of the member.
                var reports = await _reportService.GetReportsFromDb(tenantId, Guid.Parse(userId), type.ToString());
                // Only the number of reports goes into the trace, not the list itself. The trace
                // needs the RequestTelemetry feature on the request; if it is missing, this line
                // throws after the reports were fetched and the action returns 500.
                _telemetry.TrackTrace(MessageConstants.GET_REPORTS, MessageConstants.GET_REPORTS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { ReportsCount = reports.Count }), Convert.ToString(userId));
                return Ok(reports);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // Upstream status codes pass through, so an exception that carries 404 yields a
                // 404 here, while one with no StatusCode yields 500.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                // Anything that is not an HttpRequestException, including parse and null errors
                // raised above, is reported as 500.
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }


        /// <summary>
        ///  Returns a shared report available to the user. Confirms to user tenant.
        /// </summary>
        [HttpGet]
        [Route("{reportId}")]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ReportsFromDb>> GetReport([Required] Guid reportId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                // Unlike the other actions, this lookup gets no tenant id, only the user id and
                // then the report id.
                var result = await _reportService.GetReportFromDb(Guid.Parse(userId), reportId);
                // The whole result is serialized into the trace, so a larger report object makes a
                // larger telemetry payload.
                _telemetry.TrackTrace(MessageConstants.GET_REPORT,
                MessageConstants.GET_REPORT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(result), Convert.ToString(userId));
                return Ok(result);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // Same mapping as GetReports: the status code from the HttpRequestException is
                // kept, or 500 when it is null.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        ///   Clones a report. The cloned report is not automatically saved for the user making this call.
        ///   Confirms to user tenant.
        /// </summary>
        [HttpPost]
        [Route("{reportId:guid}")]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Report))]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ConflictErrorResponse), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Report>> Clone([FromRoute, Required] Guid reportId, [FromBody, Required] CloneReportRequest cloneReportViewModel)
        {
            try
            {
                // Only this route has a guid constraint, so a non-GUID segment does not match it
                // at all; on the other routes, binding a bad GUID gets the automatic 400 from
                // ApiController.
                userId = _utilityService.GetUserId();
                var userPreference = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                Guid tenantId = userPreference.DefaultTenant.Value;
                // The argument order here is user, report, tenant, then the request body, which
                // differs from SaveReport and DeleteReport; keep each call matched to its own
                // signature.
                var result = await _reportService.CloneReport(Guid.Parse(userId), reportId, tenantId, cloneReportViewModel);
                _telemetry.TrackTrace(MessageConstants.POST_REPORT_CLONE,
                MessageConstants.POST_REPORT_CLONE_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(result), Convert.ToString(userId));
                return Ok(result);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // Conflicts and not-found cases raised upstream as HttpRequestException keep their
                // codes, for example 409 for a clone that clashes.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

         /// <summary>
         ///   Imports a report into the user context. Confirms to user tenant.
         /// </summary>
         [HttpPost]
         [Route("{reportId}/save")]
         [UserIdHeader]
         [MapToApiVersion(1.0)]
         [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(ReportsFromDb))]
         [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
         [ProducesResponseType(typeof(ConflictErrorResponse), StatusCodes.Status409Conflict)]
         [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
         public async Task<ActionResult<ReportsFromDb>> SaveReport([FromRoute, Required] Guid reportId)
         {
             try
             {
                 // The user and tenant are resolved the same way as in Clone, so the import is
                 // made in the caller's default tenant.
                 userId = _utilityService.GetUserId();
                 var userPreference = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                 Guid tenantId = userPreference.DefaultTenant.Value;
                 // This call takes the tenant first, then the user, then the report.
                 var saveReportResult = await _reportService.SaveReport(tenantId, Guid.Parse(userId), reportId);
                 // The trace records only the report id, not the saved result.
                 _telemetry.TrackTrace(MessageConstants.POST_REPORT_SAVE,
                  MessageConstants.POST_REPORT_SAVE_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { ReportId = reportId }), Convert.ToString(userId));
                 // A null action name makes the Location header point back at this same save
                 // action, filled in from the current route values, and the response status is
                 // 201.
                 return CreatedAtAction(null, saveReportResult);
             }
             catch (HttpRequestException ex)
             {
                 _logger.LogError(ex.Message);
                 // Same error mapping as the other actions, so any upstream status code is passed
                 // back as it came.
                 return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
             }
             catch (Exception ex)
             {
                 _logger.LogError(ex.Message);
                 return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
             }
         }

         /// <summary>
         ///   Deletes a shared report. Confirms to user tenant.
         /// </summary>
         [HttpDelete]
         [Route("{reportId}")]
         [UserIdHeader]
         [MapToApiVersion(1.0)]
         [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
         [ProducesResponseType(typeof(ConflictErrorResponse), StatusCodes.Status409Conflict)]
         [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
         public async Task<ActionResult<ResponseModel>> DeleteReport([FromRoute, Required] Guid reportId)
         {
             try
             {
                 // Deletion also needs the default tenant, so a user with no default tenant gets a
                 // 500 before anything is deleted.
                 userId = _utilityService.GetUserId();
                 var userPreference = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                 Guid tenantId = userPreference.DefaultTenant.Value;
                 // The service returns no value, so success is shown only by the call finishing
                 // without an exception.
                 await _reportService.DeleteReport(Guid.Parse(userId), reportId, tenantId);
                 _telemetry.TrackTrace(MessageConstants.DELETE_REPORT, MessageConstants.DELETE_REPORT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { ReportId = reportId }), Convert.ToString(userId));
                 // The body is a fixed success message, not data about the deleted report.
                 return Ok(JsonResponseHandler.OkResponse(MessageConstants.REPORT_DELETION_SUCCESS));
             }
             catch (HttpRequestException ex)
             {
                 _logger.LogError(ex.Message);
                 // An HttpRequestException from the delete keeps its status code, so a 409 raised
                 // upstream reaches the client as a 409.
                 return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
             }
             catch (Exception ex)
             {
                 _logger.LogError(ex.Message);
                 return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
             }
         }
    }
}
