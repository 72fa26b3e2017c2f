using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using Asp.Versioning;
using Microsoft.Extensions.Primitives;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// CleanUpController : This controller will expose endpoints for cleaning/resetting backend database.
    /// </summary>
    [ApiController]
    [Route("/cleanup")]
    [ApiVersion("1.0")]
    public class CleanUpController : Controller
    {
        private readonly ICleanUpService _cleanUpService;
        private readonly ILogger _logger;
        private readonly ICustomTelemetry _telemetry;


        /// <summary>
        /// Dependencies are supplied by dependency injection, and the typed logger is held through
        /// the non-generic ILogger interface.
        /// </summary>
        public CleanUpController(ICleanUpService cleanUpService, ILogger<CleanUpController> logger, ICustomTelemetry telemetry)
        {
            _cleanUpService = cleanUpService;
            _logger = logger;
            _telemetry = telemetry;
        }

        /// <summary>
        /// This API will clean up the archived records in the backend database.
        /// </summary>
        /// <returns></returns>
        [HttpPost()]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> CleanUp()
        {
            // The class route is absolute and HttpPost has no template, so this action answers
            // POST /cleanup.
            try
            {
                await _cleanUpService.CleanUpDatabase();
                // Written only after CleanUpDatabase completes. The payload is null because the
                // action takes no input.
                _telemetry.TrackTrace(
                    MessageConstants.CLEAN_UP,
                    MessageConstants.CLEAN_UP_MESSAGE,
                    null,
                    HttpContext.Features.Get<Microsoft.ApplicationInsights.DataContracts.RequestTelemetry>()!.Id,
                    null,
                    User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY)!.Value
                );
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.CLEAN_UP_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                return StatusCode((int)HttpStatusCode.InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
    }
}
