/*
 * Accepts a TraceLog posted to /trace, hands it to the trace service, records a telemetry trace
 * containing the full payload, and answers 201 with a fixed confirmation message. Errors are
 * mapped as in the theme endpoints: an HttpRequestException keeps its status code or falls back to
 * 500, and any other exception gives 500.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    [ApiController]
    [Route("/trace")]
    [ApiVersion("1.0")]
    public class TraceController : Controller
    {
        #region Private readonly variables
        private readonly ITraceService _traceService;
        private readonly ILogger _logger;
        private readonly ICustomTelemetry _telemetry;
        #endregion

        #region Constructor
        public TraceController(ITraceService traceService, ILogger<TraceController> logger, ICustomTelemetry itelemetry)
        {
            _traceService = traceService;
            _logger = logger;
            _telemetry = itelemetry;
        }
        #endregion

        #region Trace POST
        /// <summary>
        /// Trace Logs - POST
        /// </summary>
        /// <returns>201 Create with Body</returns>
        /// <response code="201">Create</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public ActionResult<TraceLog> LogTrace(TraceLog traceData)
        {
            // With ApiController, the complex TraceLog parameter is bound from the request body
            // even without [FromBody].
            try
            {
                // The service call is synchronous, so any exception it throws is caught by the
                // handlers below.
                _traceService.LogTrace(traceData);
                // trace
                _telemetry.TrackTrace(MessageConstants.TRACE, MessageConstants.TRACE_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(traceData), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

                // With a null action name, CreatedAtAction builds its location from the current
                // action, and the body is the message from JsonResponseHandler.CreatedResponse.
                return CreatedAtAction(null, JsonResponseHandler.CreatedResponse(MessageConstants.TRACE_LOGGED));
            }
            catch (HttpRequestException httpRequestException)
            {
                _logger.LogError(httpRequestException.Message);
                // A status code carried by the exception is kept; otherwise the response is 500.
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
