/*
 * Exposes HTTP endpoints to list, create, update and delete the calling user's subscriptions to
 * one report, plus one endpoint that asks the service to send a subscription's email. Each action
 * reads the caller's id from UtilityService and parses it as a Guid. It passes that id with the
 * route values and body to IReportSubscriptionService, then records a telemetry trace tied to the
 * current request before replying. An HttpRequestException from the service keeps its own status
 * code, or 500 when it has none, and any other exception becomes a 500. In both cases the message
 * is logged and the body comes from JsonResponseHandler.JsonError.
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

/// <summary>
/// The class route binds {reportId} to the reportId parameter of every action that declares one,
/// and [Authorize] applies to all actions here.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("/reports/{reportId}/subscriptions")]
[Authorize]
public class ReportSubscriptionController : Controller
{
    readonly private ILogger _logger;
    readonly private ICustomTelemetry _telemetry;
    /// <summary>
    /// Only these injected services are held; no request data is kept on the instance between
    /// calls.
    /// </summary>
    private IReportSubscriptionService _reportSubscriptionService;
    private UtilityService _utilityService;

    public ReportSubscriptionController(IReportSubscriptionService reportSubscriptionService, ILogger<ReportSubscriptionController> logger, IConfiguration config, ICustomTelemetry itelemetry, UtilityService utilityService)
    {
        _reportSubscriptionService = reportSubscriptionService;
        _logger = logger;
        _telemetry = itelemetry;
        _utilityService = utilityService;
    }

    [HttpGet]
    [UserIdHeader]
    [MapToApiVersion(1)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<List<ReportSubscriptionGet>>> GetReportSubscription(Guid reportId)
    {
        try
        {
            // Guid.Parse throws when the id is missing or not a GUID, and that exception reaches
            // the general catch below and becomes a 500 rather than a 400.
            var createdByUserId = Guid.Parse(_utilityService.GetUserId());
            // The service receives both the caller and the report, so the list it returns is
            // scoped by the pair, not by report alone.
            var reportSubscriptionDetail = await _reportSubscriptionService.GetReportSubscription(createdByUserId, reportId);
            // The trace runs only after the service call succeeds, so failed requests are logged
            // but not traced here. The request telemetry id links this trace to the incoming
            // request, and the whole result is serialized as the trace payload.
            _telemetry.TrackTrace(MessageConstants.GET_REPORT_SUBSCRIPTION, MessageConstants.GET_REPORT_SUBSCRIPTION_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(reportSubscriptionDetail), Convert.ToString(createdByUserId));
            return Ok(reportSubscriptionDetail);
        }
        catch (HttpRequestException httpex)
        {
            _logger.LogError(httpex.Message);
            // Passes the downstream status through: an exception carrying 404 yields a 404
            // response, while one whose StatusCode is null falls back to 500.
            return StatusCode(Convert.ToInt32(httpex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(httpex));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
        }
    }

    [HttpPost]
    [UserIdHeader]
    [UserEmailHeader]
    [MapToApiVersion(1)]
    [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(ReportSubscriptionGet))]
    [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
    [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(ForbiddenErrorResponse))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ReportSubscriptionGet>> CreateReportSubscription(ReportSubscriptionPost reportSubscription, Guid reportId)
    {
        try
        {
            var createdByUserId = Guid.Parse(_utilityService.GetUserId());
            // The caller's email from the request header is forwarded alongside the id so the
            // service can record it with the new subscription.
            var reportSubscriptionCreated = await _reportSubscriptionService.CreateReportSubscription(reportSubscription, createdByUserId, reportId, _utilityService.GetUserEmail());
            _telemetry.TrackTrace(MessageConstants.POST_REPORT_SUBSCRIPTION, MessageConstants.POST_REPORT_SUBSCRIPTION_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(reportSubscriptionCreated), Convert.ToString(createdByUserId));
            // Replies 201 with the created subscription as the body. With no action name given,
            // the Location link is generated from the current action's route.
            return CreatedAtAction(null, reportSubscriptionCreated);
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

    [HttpPut]
    [Route("{reportSubscriptionId}")]
    [UserIdHeader]
    [UserEmailHeader]
    [MapToApiVersion(1)]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
    [ProducesResponseType(StatusCodes.Status304NotModified, Type = typeof(NotModifiedErrorResponse))]
    [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
    [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(ForbiddenErrorResponse))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ResponseModel>> UpdateReportSubscription(ReportSubscriptionPost reportSubscription, Guid reportSubscriptionId, Guid reportId)
    {
        try
        {
            var createdByUserId = Guid.Parse(_utilityService.GetUserId());
            // The service is told the report, the subscription and the caller, so an update can be
            // refused when the subscription does not belong to that pair.
            await _reportSubscriptionService.UpdateReportSubscription(reportSubscription, reportSubscriptionId, createdByUserId, reportId, _utilityService.GetUserEmail());
            // No result is taken from the update call, so the trace payload is built from the
            // request body and the subscription id instead.
            _telemetry.TrackTrace(MessageConstants.PUT_REPORT_SUBSCRIPTION, MessageConstants.PUT_REPORT_SUBSCRIPTION_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { reportSubscription, reportSubscriptionId }), Convert.ToString(createdByUserId));
            // The client gets a fixed confirmation message, not the updated subscription.
            return Ok(JsonResponseHandler.OkResponse(MessageConstants.REPORT_SUBSCRIPTION_UPDATED));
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

    [HttpDelete]
    [Route("{reportSubscriptionId}")]
    [UserIdHeader]
    [MapToApiVersion(1)]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
    [ProducesResponseType(StatusCodes.Status304NotModified, Type = typeof(NotModifiedErrorResponse))]
    [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(ForbiddenErrorResponse))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ResponseModel>> DeleteReportSubscription(Guid reportSubscriptionId, Guid reportId)
    {
        try
        {
            var createdByUserId = Guid.Parse(_utilityService.GetUserId());
            // Like update, deletion is scoped by the subscription, the caller and the report
            // together.
            await _reportSubscriptionService.DeleteReportSubscription(reportSubscriptionId, createdByUserId, reportId);
            _telemetry.TrackTrace(MessageConstants.DELETE_REPORT_SUBSCRIPTION, MessageConstants.DELETE_REPORT_SUBSCRIPTION_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { reportSubscriptionId }), Convert.ToString(createdByUserId));
            return Ok(JsonResponseHandler.OkResponse(MessageConstants.REPORT_SUBSCRIPTION_DELETED));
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
    /// The leading slash makes this route absolute, so it ignores the class prefix and is served at
    /// /sendemail/{reportSubscriptionId} with no report id.
    /// </summary>
    [HttpPost("/sendemail/{reportSubscriptionId}")]
    [UserIdHeader]
    [MapToApiVersion(1)]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(NotFoundErrorResponse))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
    public async Task<IActionResult> SendEmailTrigger(Guid reportSubscriptionId)
    {
        try
        {
            // This id is used only for the telemetry trace; the service call below receives just
            // the subscription id.
            var triggeredByUserId = Guid.Parse(_utilityService.GetUserId());
            await _reportSubscriptionService.SendEmailTrigger(reportSubscriptionId);
            _telemetry.TrackTrace(MessageConstants.TRIGGER_REPORT_SUBSCRIPTION_FUNCTION, MessageConstants.TRIGGER_REPORT_SUBSCRIPTION_FUNCTION_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { reportSubscriptionId }), Convert.ToString(triggeredByUserId));
            // The success body reuses the same message constant that the telemetry trace uses.
            return Ok(JsonResponseHandler.OkResponse(MessageConstants.TRIGGER_REPORT_SUBSCRIPTION_FUNCTION_MESSAGE));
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
