/*
 * Exposes three authenticated POST endpoints for exporting a Power BI report to a file: start an
 * export, query its status, and download the resulting file. Each action parses the caller's id
 * from UtilityService and forwards it with the request to IExportService; the status and download
 * calls take the same ExportStatusRequestParams shape. Only the start action checks its input
 * itself, accepting five formats. Errors map the same way everywhere: an HttpRequestException
 * keeps its status code and anything else becomes 500, with no logging in this class.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using Microsoft.PowerBI.Api.Models;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Newtonsoft.Json;
using TELTARO.BIHub.API.Swagger;

namespace TELTARO.BIHub.API.Controllers
{
    /// <summary>
    /// ApiController infers body binding for the parameters below, even though they carry no
    /// FromBody attribute.
    /// </summary>
    [Authorize]
    [ApiVersion("1.0")]
    [ApiController]
    public class ExportController : Controller
    {
        private readonly IExportService _exportService;
        private readonly UtilityService _utilityService;
        private readonly ICustomTelemetry _telemetry;
        /// <summary>
        /// Set per action from the parsed caller id and used for both the service call and
        /// telemetry.
        /// </summary>
        private Guid userId;

        /// <summary>
        /// Add IExportService class defination in Constructor
        /// </summary>
        public ExportController(IExportService exportService,ICustomTelemetry itelemetry,
            UtilityService utilityService)
        {
            _exportService = exportService;
            _telemetry = itelemetry;
            _utilityService = utilityService;
        }
        /// <summary>
        /// Get the status for an export job for any export for a Power BI report.
        /// </summary>
        [HttpPost("exportStatus")]
        [UserIdHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ExportStatus>> GetExportStatus(ExportStatusRequestParams request)
        {
            try
            {
                // A non-GUID id throws FormatException, which the general catch returns as 500.
                userId = Guid.Parse(_utilityService.GetUserId());
                // The trace is written before the service call, so it appears even when the status
                // lookup later fails.
                _telemetry.TrackTrace(MessageConstants.GET_EXPORT_STATUS, MessageConstants.GET_EXPORT_STATUS_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(request),
                    Convert.ToString(userId));               
                var result = await _exportService.GetExportStatus(userId, request);
                return Ok(result);
            }
            catch (HttpRequestException ex)
            {
                // A missing status code falls back to 500; a downstream 401 or 404 is passed
                // through unchanged as its number.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// Convert a Power BI report to another format and generate a file.
        /// </summary>
        [HttpPost("export")]
        [UserIdHeader]
        [UserEmailHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Export>> GetExportID(ExportReportConfiguration request)
        {
            try
            {               
                userId = Guid.Parse(_utilityService.GetUserId());
                string uemail = _utilityService.GetUserEmail();
                // Lowercasing makes the format check case-insensitive and also changes the request
                // itself, so the service and telemetry see the lowercase value; for example "PDF"
                // becomes "pdf" and passes. A null ExportType throws here and ends as 500.
                request.ExportType = request.ExportType.ToLower();
                // Only these five formats are accepted; anything else goes to the 400 branch.
                if (request.ExportType == "pdf" || request.ExportType == "png" || request.ExportType == "pptx" || request.ExportType == "xlsx" || request.ExportType == "csv")
                {
                    Export result = null;
                    result = await _exportService.GetExportID(userId, request, uemail);
                    // A null result from the service becomes a bare 404 with no JSON body, and no
                    // trace is written.
                    if (result == null)
                    {
                        return NotFound();
                    }
                    // Unlike the status and download actions, this trace is written only after an
                    // export has been created.
                    _telemetry.TrackTrace(MessageConstants.GET_EXPORT_ID, MessageConstants.GET_EXPORT_ID_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(request),
                    Convert.ToString(userId));
                    return Ok(result);
                }
                else
                {
                    // An unsupported format such as "docx" is reported by wrapping the message in
                    // an HttpRequestException with BadRequest, so JsonResponseHandler formats it
                    // the same way as a thrown request error.
                    return StatusCode(StatusCodes.Status400BadRequest, JsonResponseHandler.JsonError(new HttpRequestException(MessageConstants.INVALID_EXPORT, null, HttpStatusCode.BadRequest)));
                }
            }
            catch (HttpRequestException ex)
            {
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }

        /// <summary>
        /// Downloads an exported file.
        /// </summary>
        [HttpPost("downloadFile")]
        [UserIdHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<MemoryStream>> GetExportedReport(ExportStatusRequestParams request)
        {
            try
            {
                userId = Guid.Parse(_utilityService.GetUserId());
                // Traced before the download so the attempt is recorded even when fetching the
                // file fails.
                _telemetry.TrackTrace(MessageConstants.GET_EXPORTED_REPORT, MessageConstants.GET_EXPORTED_REPORT_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>().Id, JsonConvert.SerializeObject(request),
                    Convert.ToString(userId));           
                // Whatever the service returns is passed to Ok unchanged; no null check is made
                // here.
                var blob = await _exportService.GetExportedReport(userId, request);
                return Ok(blob);
            }
            catch (HttpRequestException ex)
            {
                // Same status passthrough as the other actions, defaulting to 500.
                return StatusCode(Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(ex));
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(ex));
            }
        }
    }
}
