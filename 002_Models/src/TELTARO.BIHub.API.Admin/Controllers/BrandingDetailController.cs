/*
 * Exposes GET, POST, PUT and DELETE on /branding for API version 1.0 and hands each one to the
 * injected branding service. Every action follows the same path: await the service, write a trace
 * through the custom telemetry, then wrap the outcome in an action result. The trace is tagged
 * with the Application Insights request id and the caller's object-id claim. No action takes an
 * identifier, so the service alone decides which branding record is read or changed. Failures are
 * handled in two tiers: HttpRequestException keeps its upstream status code, and anything else
 * becomes a 500 with a JSON error body.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.ComponentModel.Design;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Controllers
{
    /// <summary>
    /// Class for branding detail controller
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("/branding")]
    public class BrandingDetailController : Controller
    {
        /// <summary>
        /// Variable for ILogger
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Variable BrandingDetailService
        /// </summary>
        private readonly IBrandingDetailService _brandingService;
        /// <summary>
        /// Variable for CustomTelemetry
        /// </summary>
        private readonly ICustomTelemetry _telemetry;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrandingDetailController"/> class.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ibrandingService"></param>
        /// <param name="itelemetry"></param>
        public BrandingDetailController(ILogger<BrandingDetailController> logger, IBrandingDetailService ibrandingService, ICustomTelemetry itelemetry)
        {
            // The logger, branding service and telemetry sink come from dependency injection, and
            // every action uses all three.
            _logger = logger;
            _brandingService = ibrandingService;
            _telemetry = itelemetry;
        }

        /// <summary>
        /// Get branding detail
        /// </summary>
        /// <returns></returns>
        [MapToApiVersion(1)]
        [HttpGet]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(BrandingModel))]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<BrandingModel>> GetBrandingDetail()
        {
            try
            {
                // The service call runs before the trace, so a trace is written only after it
                // succeeds; a failure goes straight to the catch blocks and is only logged.
                BrandingModel brandingResult = await _brandingService.GetBrandingModel();
                // The trace carries the request telemetry id for correlation, the serialized
                // result as payload and the object-id claim value as the caller. FindFirst returns
                // null when the claim is absent, so this line needs an authenticated user who
                // carries that claim.
                _telemetry.TrackTrace(MessageConstants.GET_BRANDING, MessageConstants.GET_BRANDING_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(brandingResult), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(brandingResult);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // An HttpRequestException keeps its upstream status when one is set, so a 404 from
                // a downstream call is returned here as 404. When StatusCode is null the response
                // falls back to 500, and JsonError shapes the body.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                // Any other exception is logged by its message only and returned as 500. This
                // includes one thrown by the telemetry call after the service has already
                // succeeded.
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// Add branding detail
        /// </summary>
        /// <param name="brandingModel"></param>
        /// <returns></returns>
        [MapToApiVersion(1)]
        [HttpPost]
        [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(BrandingModel))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<BrandingModel>> AddBrandingDetail(PostBrandingModel brandingModel)
        {
            try
            {
                BrandingModel brandingResult = await _brandingService.AddBrandingDetail(brandingModel);
                // Unlike GET, the trace payload is the incoming request model rather than the
                // saved result.
                _telemetry.TrackTrace(MessageConstants.POST_BRANDING, MessageConstants.POST_BRANDING_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(brandingModel), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // Responds 201 Created with the record returned by the service as the body.
                return CreatedAtAction(null, brandingResult);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                // Same mapping as in GET: the upstream status if present, otherwise 500.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// Update branding detail
        /// </summary>
        /// <param name="brandingModel"></param>
        /// <returns></returns>
        [MapToApiVersion(1)]
        [HttpPut]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(BrandingModel))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(BadRequestErrorResponse))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<BrandingModel>> UpdateBrandingDetail(PostBrandingModel brandingModel)
        {
            try
            {
                // PUT takes the same PostBrandingModel as POST; with no id passed, the service
                // decides which stored record is replaced.
                BrandingModel brandingResult = await _brandingService.UpdateBrandingDetail(brandingModel);
                _telemetry.TrackTrace(MessageConstants.PUT_BRANDING, MessageConstants.PUT_BRANDING_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(brandingModel), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                return Ok(brandingResult);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// Delete branding detail
        /// </summary>
        /// <returns></returns>
        [MapToApiVersion(1)]
        [HttpDelete]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ResponseModel))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(InternalServerErrorResponse))]
        public async Task<ActionResult<ResponseModel>> DeleteBrandingDetail()
        {
            try
            {
                await _brandingService.DeleteBrandingDetail();
                // There is no model to attach, so the payload argument is null.
                _telemetry.TrackTrace(MessageConstants.DELETE_BRANDING, MessageConstants.DELETE_BRANDING_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, null, User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);
                // The success body is a standard response built from a fixed message constant, not
                // the deleted record.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.BRANDING_DETAIL_DELETE_SUCCESS));
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }
    }
}
