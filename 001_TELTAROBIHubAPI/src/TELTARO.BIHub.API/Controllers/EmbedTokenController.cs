/*
 * Exposes four authenticated POST endpoints that return Power BI embed tokens for a report, a
 * dashboard or a dataset, or a list of the caller's assets with tokens. Every action follows the
 * same path: parse the caller's id through UtilityService, load that user's preferences to get the
 * default tenant, pass the tenant as the account id to IEmbedConfigService, write a telemetry
 * trace tied to the current request, and return 200 with the result. Failures become JSON bodies
 * through JsonResponseHandler: an HttpRequestException keeps its own status code, and anything
 * else becomes 500.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Swagger;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.PowerBI.Api.Models;
using Microsoft.PowerBI.Api;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace TELTARO.BIHub.API.Controllers
{
    /// <summary>
    /// Authorize on the class covers every action. ApiController binds the complex parameters from
    /// the body and answers 400 on its own when model validation fails, so a missing Required body
    /// never reaches the action code.
    /// </summary>
    [Authorize]
    [ApiVersion("1.0")]
    [ApiController]
    public class EmbedTokenController : Controller
    {
        private readonly IEmbedConfigService _embedConfigService;
        private readonly ILogger _logger;
        private readonly ICustomTelemetry _telemetry;
        /// <summary>
        /// Set at the start of each action and then reused for the service call and the telemetry
        /// user field; it holds Guid.Empty until an action has parsed it.
        /// </summary>
        private Guid userId;
        private readonly IUserDetailService _userDetailService;
        private readonly UtilityService _utilityService;
        /// <summary>
        /// All dependencies come from dependency injection and are stored as given.
        /// </summary>
        public EmbedTokenController(IEmbedConfigService embedConfigService,
           ILogger<EmbedTokenController> logger, IConfiguration config,ICustomTelemetry itelemetry,IUserDetailService userDetailService, UtilityService utilityService)
        {
            _logger = logger;
            _embedConfigService = embedConfigService;
            _telemetry = itelemetry;
            _userDetailService = userDetailService;
            _utilityService = utilityService;

        }
        /// <summary>
        /// Report Embad Token
        /// </summary>
        [HttpPost("reports/generateEmbedToken")]
        [UserIdHeader]
        [UserEmailHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<EmbedTokenResponse>> GetReportEmbedToken([FromBody][Required] EmbedConfigReportRequestBody requestBody)
        {
            // Every step below throws into the catches, so a failure at any point, including the
            // telemetry call, replaces the token with an error response.
            try
            {
                // Guid.Parse throws FormatException when the id is not a GUID; that is not an
                // HttpRequestException, so it falls to the general catch and the caller gets 500
                // rather than 400.
                userId = Guid.Parse(_utilityService.GetUserId());
                string username = _utilityService.GetUserEmail();
                UserPreference userDetails = await _userDetailService.GetUserPreferences(userId);
                // The tenant from the user's stored preferences, not anything in the request,
                // decides which account the token is issued against.
                var accountID = userDetails.DefaultTenant.Value;
                // The whole request body and the caller's email go to the service; this is the
                // only action that forwards the full body.
                var result = await _embedConfigService.GetReportEmbedToken(accountID, userId, requestBody, username);               

                // Traced only after the token is obtained, so failed calls leave just the error
                // log. The body is wrapped in an anonymous object, so the logged JSON has the
                // shape {"requestBody": {...}}, and the trace is correlated through the
                // Application Insights request id.
                _telemetry.TrackTrace(MessageConstants.POST_REPORT_EMBED_TOKEN, MessageConstants.POST_REPORT_EMBED_TOKEN_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { requestBody }), Convert.ToString(userId));
                return Ok(result);

            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // When the exception has no status code the ?? falls back to 500; when a
                // downstream call failed with NotFound, Convert.ToInt32 turns the enum into 404
                // and that code is returned to the client.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));

            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace, and the response is always 500.
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }
        /// <summary>
        /// Generate Dashboard Token
        /// </summary>
        [HttpPost("dashboards/generateEmbedToken")]
        [UserIdHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
       
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<EmbedToken>> GetDashboardEmbedToken([Required][FromBody] DashboardEmbedConfiguration requestBody)
        {
            try
            {
                userId = Guid.Parse(_utilityService.GetUserId());
                UserPreference userDetails = await _userDetailService.GetUserPreferences(userId);
                var accountID = userDetails.DefaultTenant.Value;
                // Only the dashboard id is taken from the body; this route declares no email
                // header and passes no username to the service.
                var result = await _embedConfigService.GetDashboardEmbedToken(accountID, userId, requestBody.DashboardId);

                // Only TokenId and Expiration are logged rather than the whole result, and the
                // null-conditional operators let the trace be written even when the service
                // returns null.
                _telemetry.TrackTrace(MessageConstants.POST_DASHBOARD_EMBED_TOKEN, MessageConstants.POST_DASHBOARD_EMBED_TOKEN_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { TokenId = result?.TokenId, Expiration = result?.Expiration }), Convert.ToString(userId));
                return Ok(result);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// Generate Embedded Report Token For Editing
        /// </summary>
        [HttpPost("datasets/generateEmbedTokenForCreate")]
        [UserIdHeader]
        [UserEmailHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<EmbedToken>> GetDatasetEmbedToken([Required][FromBody] DatasetEmbedConfiguration requestBody)
        {
            try
            {
                userId = Guid.Parse(_utilityService.GetUserId());
                string username = _utilityService.GetUserEmail();
                UserPreference userDetails = await _userDetailService.GetUserPreferences(userId);
                var accountID = userDetails.DefaultTenant.Value;
                // The dataset id and the caller's email are passed through; the route name marks
                // this token as the one used for creating content.
                var result = await _embedConfigService.GetDatasetEmbedToken(accountID, userId, requestBody.DatasetId, username);
                // Same logging rule as the dashboard action: identifier and expiry only.
                _telemetry.TrackTrace(MessageConstants.POST_REPORT_DATASET_EMBED_TOKEN, MessageConstants.POST_REPORT_DATASET_EMBED_TOKEN_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { TokenId = result?.TokenId, Expiration = result?.Expiration }), Convert.ToString(userId));
                return Ok(result);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// Get Assets With Embed Token
        /// </summary>
        [HttpPost("assetsWithEmbedToken")]
        [UserIdHeader]
        [UserEmailHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<List<AssetWithEmbedTokenV2>>> GetAssetsWithEmbedTokenV2()
        {
            // This action takes no body; the asset list is decided entirely by the caller's id,
            // email and default tenant.
            try
            {
                userId = Guid.Parse(_utilityService.GetUserId());
                UserPreference userDetails = await _userDetailService.GetUserPreferences(userId);
                var accountID = userDetails.DefaultTenant.Value;
                string username = _utilityService.GetUserEmail();
                // The email is read after the preferences lookup here, unlike the other actions,
                // but the values passed are the same.
                var result = await _embedConfigService.GetAssetsWithEmbedTokenV2(accountID, userId, username);

                // Only the number of assets is logged; a null result logs assetCount as null
                // instead of throwing.
                _telemetry.TrackTrace(MessageConstants.POST_ASSETS_EMBED_TOKEN, MessageConstants.POST_ASSETS_EMBED_TOKEN_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(new { assetCount = result?.Count }), Convert.ToString(userId));
                return Ok(result);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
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
