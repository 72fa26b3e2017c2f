/*
 * Serves branding settings through one authorized GET endpoint. The action resolves the caller's
 * id through UtilityService, fetches the branding model from IBrandingDetailService, records a
 * trace holding the serialized model and that id, and returns the model with 200. An
 * HttpRequestException keeps its status code when it has one and falls back to 500 otherwise; any
 * other exception becomes a 500.
 */
using TELTARO.BIHub.API.Interface;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Asp.Versioning;
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Swagger;
using Newtonsoft.Json;
using TELTARO.BIHub.API.Auth;

namespace TELTARO.BIHub.API.Controllers
{
    [Authorize]
    [ApiController]
    [ApiVersion("1.0")]
    [Route("/branding")]
    public class BrandingDetailController : Controller
    {
        private readonly ILogger _logger;
        private readonly UtilityService _utilityService;
        private readonly IBrandingDetailService _brandingService;
        private readonly ICustomTelemetry _telemetry;
        /// <summary>
        /// Set at the start of the action and read only by the telemetry call.
        /// </summary>
        private string? userId;

        public BrandingDetailController(ILogger<BrandingDetailController> logger, IBrandingDetailService ibrandingService, ICustomTelemetry itelemetry, UtilityService utilityService)
        {
            _logger = logger;
            _brandingService = ibrandingService;
            _telemetry = itelemetry;
            _utilityService = utilityService;
        }

        [HttpGet]
        [UserIdHeader]
        [ProducesResponseType(typeof(BrandingModel), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<BrandingModel>> GetBrandingDetail()
        {
            try
            {
                userId = _utilityService.GetUserId();
                var brandingModel= await _brandingService.GetBrandingModel();
                // The user id serves only the trace: the branding lookup takes no user argument,
                // and the id is passed as a string without Guid parsing, so a malformed id does
                // not fail this action.
                _telemetry.TrackTrace(MessageConstants.GET_BRANDING, MessageConstants.GET_BRANDING_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>()!.Id, JsonConvert.SerializeObject(brandingModel), userId);
                return this.Ok(brandingModel);
            }
            catch (HttpRequestException exception)
            {
                this._logger.LogError(exception.Message);
                // For example, an exception carrying Forbidden returns 403, while one with no
                // StatusCode returns 500.
                return this.StatusCode(Convert.ToInt32(exception.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
            }
            catch (Exception exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
    }
}
