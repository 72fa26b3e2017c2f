/*
 * Exposes authorized, versioned HTTP endpoints that list, read, create, update and delete a user's
 * bookmarks under a report, passing the work to IBookmarkService. Every action follows the same
 * path. It resolves the caller's id through UtilityService, parses it into a Guid and calls the
 * service with the route ids and that Guid. It then records a trace through ICustomTelemetry, tied
 * to the current request's telemetry id, and returns the result. Failures become JSON error
 * bodies: an HttpRequestException keeps its own status code when it carries one, and any other
 * exception becomes a 500.
 */
namespace TELTARO.BIHub.API.Controllers
{
    using System.ComponentModel.DataAnnotations;
    using TELTARO.BIHub.API.Common;
    using TELTARO.BIHub.API.Interface;
    using TELTARO.BIHub.API.Model;
    using Microsoft.ApplicationInsights.DataContracts;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using Asp.Versioning;
    using System.Security.Claims;
    using TELTARO.BIHub.API.Swagger;
    using System.Net;
    using Microsoft.IdentityModel.Tokens;
    using TELTARO.BIHub.API.Auth;
    using Newtonsoft.Json;
    using Microsoft.IdentityModel.JsonWebTokens;

    /// <summary>
    /// All actions sit under the report route, so reportId always binds from the path, and
    /// Authorize applies to every one of them.
    /// </summary>
    [ApiController]
    [Authorize]
    [ApiVersion("1.0")]
    [Route("/reports/{reportId}/bookmarks")]
    public class BookmarkController : Controller
    {
        private readonly ILogger _logger;
        private readonly IBookmarkService _bookmarkService;
        private readonly UtilityService _utilityService;
        /// <summary>
        /// Caller id for the current action; each action assigns it from UtilityService before
        /// reading it, so no action relies on a value left by another.
        /// </summary>
        private string? userId;
        private readonly ICustomTelemetry _telemetry;


        public BookmarkController(ILogger<BookmarkController> logger, IBookmarkService bookmarkService, IConfiguration config, ICustomTelemetry itelemetry, UtilityService utilityService)
        {
            _logger = logger;
            _bookmarkService = bookmarkService;
            _telemetry = itelemetry;
            _utilityService = utilityService;
        }

        /// <summary>
        /// Lists the caller's bookmarks for the report in the route and returns 200 with whatever
        /// sequence the service gives back.
        /// </summary>
        [HttpGet]
        [UserIdHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IEnumerable<Bookmark>>> GetBookmarks([Required] Guid reportId)
        {
            try
            {
                // new Guid throws when the id is null or not in Guid format; that is not an
                // HttpRequestException, so it reaches the general catch and the caller gets a 500.
                userId = _utilityService.GetUserId();
                var bookmarks = await _bookmarkService.GetBookmarks(reportId, new Guid(userId));
                // Only the bookmark count goes into the trace, not the bookmarks themselves. The
                // null-forgiving operator assumes the request telemetry feature is present; if it
                // is absent, the resulting exception is handled by the general catch.
                _telemetry.TrackTrace(MessageConstants.GET_REPORT_BOOKMARKS, MessageConstants.GET_REPORT_BOOKMARKS_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>()!.Id, JsonConvert.SerializeObject(new { bookmarkCount = bookmarks.Count() }), Convert.ToString(userId));
                return this.Ok(bookmarks);
            }
            catch (HttpRequestException exception)
            {
                this._logger.LogError(exception.Message);
                // A service-side HttpRequestException keeps its status: one raised with NotFound
                // returns 404, while one with no StatusCode falls back to 500.
                // JsonResponseHandler.JsonError builds the body from the exception.
                return this.StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
            }
            catch (Exception exception)
            {
                // Any other failure, including a malformed user id, is logged by its message alone
                // and reported as 500.
                this._logger.LogError(exception.Message);
                return this.StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        [HttpGet]
        [Route("{bookmarkId}")]
        [UserIdHeader]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Bookmark>> GetBookmark([Required] Guid reportId, [Required] Guid bookmarkId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                var bookmark = await _bookmarkService.GetBookmark(reportId, bookmarkId, new Guid(userId));
                // Unlike the list action, this trace holds the whole serialized bookmark returned
                // by the service.
                _telemetry.TrackTrace(MessageConstants.GET_REPORT_BOOKMARK, MessageConstants.GET_REPORT_BOOKMARK_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>()!.Id, JsonConvert.SerializeObject(bookmark), Convert.ToString(userId));
                return this.Ok(bookmark);
            }
            catch (HttpRequestException exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
            }
            catch (Exception exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        [HttpPost]
        [UserIdHeader]
        [ProducesResponseType(typeof(Bookmark), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Bookmark>> CreateBookmark([FromBody][Required] BookmarkView bookmark, [Required] Guid reportId)
        {
            try
            {
                // Validation throws HttpRequestException with BadRequest, so the first catch below
                // turns it into a 400 and the field name appended to the message shows which check
                // failed. DisplayName is checked before BookmarkState, so a body missing both
                // reports only DisplayName.
                if (CollectionUtilities.IsNullOrEmpty(bookmark.DisplayName))
                {
                    throw new HttpRequestException(MessageConstants.VALIDATION_FAILURE + "DisplayName", null, HttpStatusCode.BadRequest);
                }
                if (CollectionUtilities.IsNullOrEmpty(bookmark.BookmarkState))
                {
                    throw new HttpRequestException(MessageConstants.VALIDATION_FAILURE + "BookmarkState", null, HttpStatusCode.BadRequest);
                }
                // The user id is read only after both checks pass, so an invalid body is rejected
                // before the service is called.
                userId = _utilityService.GetUserId();
                var response = await _bookmarkService.CreateBookmark(bookmark, reportId, new Guid(userId));

                _telemetry.TrackTrace(MessageConstants.POST_REPORT_BOOKMARK, MessageConstants.POST_REPORT_BOOKMARK_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>()!.Id, JsonConvert.SerializeObject(response), Convert.ToString(userId));

                // Returns 201 Created with the service's response as the body, not the submitted
                // view.
                return this.CreatedAtAction(null, response);
            }

            catch (HttpRequestException exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
            }
            catch (Exception exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        [HttpPut]
        [Route("{bookmarkId}")]
        [UserIdHeader]
        [ProducesResponseType(typeof(Bookmark), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Bookmark>> EditBookmark([FromBody][Required] UpdateBookmarkModel bookmark, [Required] Guid bookmarkId, [Required] Guid reportId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                // No field checks run here; state, display name and type from the body go to the
                // service as given.
                var response = await _bookmarkService.EditBookmark(reportId, bookmarkId, new Guid(userId), bookmark.BookmarkState, bookmark.DisplayName, bookmark.Type);
                // The trace records the submitted update body, not the service's response.
                _telemetry.TrackTrace(MessageConstants.PUT_REPORT_BOOKMARK, MessageConstants.PUT_REPORT_BOOKMARK_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>()!.Id, JsonConvert.SerializeObject(bookmark), Convert.ToString(userId));
                return this.Ok(response);
            }
            catch (HttpRequestException exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
            }
            catch (Exception exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }

        [HttpDelete]
        [Route("{bookmarkId}")]
        [UserIdHeader]
        [ProducesResponseType(typeof(ResponseModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(UnauthorizedErrorResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ForbiddenErrorResponse), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(NotFoundErrorResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InternalServerErrorResponse), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> DeleteBookmark([FromRoute][Required] Guid reportId, [FromRoute][Required] Guid bookmarkId)
        {
            try
            {
                userId = _utilityService.GetUserId();
                // Nothing is returned from the service here; if the call completes without
                // throwing, the delete counts as successful.
                await _bookmarkService.DeleteBookmark(reportId, bookmarkId, new Guid(userId));
                _telemetry.TrackTrace(MessageConstants.DELETE_REPORT_BOOKMARK, MessageConstants.DELETE_REPORT_BOOKMARK_MESSAGE, null, this.HttpContext.Features.Get<RequestTelemetry>()!.Id, JsonConvert.SerializeObject(new { reportId = reportId, bookmarkId = bookmarkId }), Convert.ToString(userId));
                // The success body is a fixed message built by JsonResponseHandler, not the
                // deleted bookmark.
                var response = JsonResponseHandler.OkResponse(MessageConstants.BOOKMARK_DELETION_SUCCESS);
                return this.Ok(response);
            }
            catch (HttpRequestException exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
            }
            catch (Exception exception)
            {
                this._logger.LogError(exception.Message);
                return this.StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
            }
        }
    }
}
