/*
 * Serves the signed-in user's datasets through versioned HTTP endpoints that list them, fetch one
 * by id and delete one. Each action reads the caller's id from UtilityService. The list and delete
 * actions also resolve the user's default tenant through IUserDetailService and then call
 * IDatasetService. The service takes dataset ids as strings, so each Guid from the route is
 * converted with ToString before the call. Every action writes an Application Insights trace under
 * the current request id before returning 200. An HttpRequestException keeps its status code and
 * any other exception becomes 500.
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
    /// All actions need authentication and are bound to API version 1.0 under /datasets. Under
    /// [ApiController], a datasetId that does not parse as a Guid produces an automatic 400 before
    /// the action runs, which is why [Required] on a non-nullable Guid has nothing more to reject.
    /// </summary>
    [ApiController, ApiVersion("1.0"), Authorize, Route("/datasets")]
    public class DatasetController : Controller
    {
        private readonly ILogger _logger;
        private readonly IDatasetService _datasetService;
        private readonly UtilityService _utilityService;
        /// <summary>
        /// Each action assigns this at its start and reads it again in the same action for the
        /// service call and the telemetry user field, so it cannot be readonly.
        /// </summary>
        private string userId;
        private readonly ICustomTelemetry _telemetry;
        /// <summary>
        /// Provides the preferences whose DefaultTenant limits the list and delete operations to
        /// one tenant.
        /// </summary>
        private readonly IUserDetailService _userDetailService;

        public DatasetController(ILogger<DatasetController> logger, IDatasetService datasetService, ICustomTelemetry itelemetry, IUserDetailService userDetailService, UtilityService utilityService)
        {
            _logger = logger;
            _datasetService = datasetService;
            _telemetry = itelemetry;
            _userDetailService = userDetailService;
            _utilityService = utilityService;
        }

        /// <summary>
        /// Get all the Datasets corresponding to a User from Azure SQL database
        /// </summary>
        /// <returns>
        /// A List of Datasets 
        /// </returns>
        /// <response code="200">A list of Datasets</response>
        /// <response code="400">Bad Request</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ReportsFromDb>> GetDatasets()
        {

            try
            {
                // A value from UtilityService that is not a GUID makes Guid.Parse throw
                // FormatException, which the general catch turns into a 500.
                userId = _utilityService.GetUserId();
                var userPreferences = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                // A null DefaultTenant makes this cast throw, so a user without a default tenant
                // gets a 500 from this action.
                Guid defaultTenantId = (Guid)userPreferences.DefaultTenant;
                // Datasets come back as ReportsFromDb items, filtered by both the default tenant
                // and the user.
                List<ReportsFromDb> reports = await _datasetService.GetDatasetsFromDb(defaultTenantId, Guid.Parse(userId));
                // The trace logs just the number of datasets, for example {"count":0} for an empty
                // list, which still returns 200 with an empty array. The trace runs inside the
                // try, so a failure while writing it also ends as 500.
                _telemetry.TrackTrace(MessageConstants.GET_DATASETS, MessageConstants.GET_DATASETS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { count = reports.Count }), Convert.ToString(userId));
                return Ok(reports);
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                // When the exception has no status code, 500 is used. Otherwise the code is
                // forwarded unchanged, so HttpStatusCode.Forbidden becomes 403. This catch must
                // come before the general one, which C# would otherwise reject as unreachable
                // ordering.
                return StatusCode(Convert.ToInt32(e.StatusCode ?? System.Net.HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(e));
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                // Catches everything else, including parse and cast failures, and returns it as
                // 500 with the error in the JSON body.
                return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(e));
            }
        }

        /// <summary>
        /// Get details of a specific Dataset referenced by Id from the Azure SQL database
        /// </summary>
        /// <returns>
        /// Details of a Single Dataset referenced by Id
        /// </returns>
        /// <response code="200">Details of a single dataset</response>
        /// <response code="400">Bad Request</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet, Route("{datasetId}")]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ReportsFromDb>> GetDataset([Required] Guid datasetId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                // The dataset id goes to the service as a string. Guid.ToString uses the lowercase
                // hyphenated form, such as "3f2504e0-4f89-11d3-9a0c-0305e82c3301". No tenant
                // lookup happens here, only the user id and dataset id are passed.
                var dataset = await _datasetService.GetDatasetFromDb(Guid.Parse(userId), datasetId.ToString());
                // The entire dataset is serialized into the trace, so larger datasets produce
                // larger trace entries.
                _telemetry.TrackTrace(MessageConstants.GET_DATASET, MessageConstants.GET_DATASET_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(dataset), Convert.ToString(userId));
                return Ok(dataset);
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
        /// Detele a specific Dataset using Id from the Azure SQL database
        /// </summary>
        /// <param name="datasetId"> The Dataset Id </param> 
        /// <returns>
        /// Response code
        /// </returns>
        /// <response code="200">Dataset for the given Id successfully deleted from the database</response>
        /// <response code="400">Bad Request</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        /// <response code="409">Conflict Error</response>
        [HttpDelete, Route("{datasetId}")]
        [UserIdHeader]
        [MapToApiVersion(1.0)]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BadRequestErrorResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ConflictErrorResponse), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ResponseModel>> DeleteDataset([Required][FromRoute] Guid datasetId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                var userPreferences = await _userDetailService.GetUserPreferences(Guid.Parse(userId));
                // The delete is filtered by user, dataset and default tenant, so a missing default
                // tenant stops the request here, before the service is called.
                Guid defaultTenantId = (Guid)userPreferences.DefaultTenant;
                // A 409 or 400 listed for this action reaches the caller only if the service
                // throws an HttpRequestException carrying that status, which the catch below
                // forwards.
                await _datasetService.DeleteDataset(Guid.Parse(userId), datasetId.ToString(), defaultTenantId);
                // Only the id is traced, as {"datasetId":"..."}. It is written after the delete
                // returns, so a telemetry failure reports 500 even though the delete already
                // completed.
                _telemetry.TrackTrace(MessageConstants.DELETE_DATASET, MessageConstants.DELETE_DATASET_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>().Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { datasetId }), Convert.ToString(userId));
                // The 200 body is the success message wrapped by JsonResponseHandler, not the
                // deleted dataset.
                return Ok(JsonResponseHandler.OkResponse(MessageConstants.DATASET_DELETION_SUCCESS));
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e.Message);
                // Here, for example, HttpStatusCode.Conflict from the service becomes a 409
                // response. A null StatusCode becomes 500.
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
