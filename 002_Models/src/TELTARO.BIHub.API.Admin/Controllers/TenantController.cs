/*
 * Exposes the admin HTTP endpoints under /tenants, all mapped to API version 1.0. They list,
 * create, update, onboard and delete tenants, read and refresh tenant assets, page through tenant
 * users, manage tenant-level roles and report-to-dataset bindings, and offer three hidden
 * service-principal-profile maintenance calls. Almost every action follows the same path: it
 * delegates to the injected tenant or user service, records a telemetry trace tagged with the
 * request's telemetry id and the caller's object-id claim, then returns 200 or 201. Failures go
 * through two catch blocks: an HttpRequestException keeps its own status code, and any other
 * exception becomes a 500.
 */
using Asp.Versioning;
using TELTARO.BIHub.API.Admin.Models;
using TELTARO.BIHub.API.Admin.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.Features;
using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.PowerBI.Api.Models;
using Microsoft.ApplicationInsights.DataContracts;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.InteropServices;

namespace TELTARO.BIHub.API.Admin.Controllers;

/// <summary>
/// The controller route is absolute, so every action template below is appended to /tenants. The
/// ApiController attribute infers binding sources: route parameters come from the route, simple
/// types from the query. It also turns failed model binding or a failed Required check into an
/// automatic 400 before any action body runs. A non-GUID value in a Guid route segment therefore
/// never reaches a try block here.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("/tenants")]
public class TenantController : Controller
{
    /// <summary>
    /// Handles listing, creation, update, onboarding, name checks, dataset bindings, tenant-level
    /// roles and the service-principal-profile maintenance calls.
    /// </summary>
    private readonly ITenantService _tenantService;
    /// <summary>
    /// Used for refreshing and reading tenant assets and for the paged user list. Onboarding an
    /// existing tenant calls both this service and the tenant service.
    /// </summary>
    private readonly IUserService _userService;
    /// <summary>
    /// Declared as the non-generic ILogger but filled from ILogger&lt;TenantController&gt;, so
    /// entries still carry this controller's category name.
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// Receives one trace per successful call on every action except the three hidden maintenance
    /// ones. Each trace is written only after the service call has returned, so a failed call
    /// leaves a log entry but no trace.
    /// </summary>
    private readonly ICustomTelemetry _telemetry;

    /// <summary>
    /// All four dependencies arrive through dependency injection and are stored as given, without
    /// null checks.
    /// </summary>
    public TenantController(ITenantService tenantService, IUserService iuserService, ILogger<TenantController> logger, ICustomTelemetry itelemetry)
    {
        _tenantService = tenantService;
        _userService = iuserService;
        _logger = logger;
        _telemetry = itelemetry;
    }

    /// <summary>
    /// POST /tenants/{tenantId}/refreshAssets. Asks the user service to refresh the tenant's assets
    /// and answers with a fixed success message, not the refreshed data. GetAssets is the matching
    /// read.
    /// </summary>
    [HttpPost]
    [Route("{tenantId}/refreshAssets")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(ResponseModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status401Unauthorized, type: typeof(UnauthorizedErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ResponseModel>> RefreshAssets(Guid tenantId)
    {
        try
        {
            // Runs before the telemetry call on purpose, so that a trace exists only for refreshes
            // that completed without throwing.
            await _userService.RefreshAssets(tenantId);

            // Shared trace pattern used by most actions: event name, message, a null argument, the
            // Application Insights request id, a JSON payload and the caller's object-id claim.
            // The `!` and the direct `.Value` require both the RequestTelemetry feature and that
            // claim to be present. If either is missing, the resulting NullReferenceException
            // lands in the general catch and the client gets 500, even though the refresh already
            // happened.
            _telemetry.TrackTrace(MessageConstants.POST_REFRESH_ASSETS, MessageConstants.POST_REFRESH_ASSETS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            // OkResponse wraps the constant message into the ResponseModel body that the 200
            // response type declares.
            return Ok(JsonResponseHandler.OkResponse(MessageConstants.ASSET_REFRESH_SUCCESS));
        }
        catch (HttpRequestException exception)
        {
            // Only the exception's message text is passed to the logger, not the exception object
            // itself.
            _logger.LogError(exception.Message);
            // HttpRequestException.StatusCode is nullable. A downstream 404 comes through as 404.
            // A failure with no HTTP status, such as a connection error, falls back to 500.
            // Convert.ToInt32 turns the enum into its numeric code.
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            // Any other exception type ends up here, including failures from the telemetry line.
            _logger.LogError(exception.Message);
            // Unlike the other actions, this body is a plain string: the constant, two spaces,
            // then the exception message, rather than the JsonError shape.
            return StatusCode(StatusCodes.Status500InternalServerError, MessageConstants.INTERNAL_SERVER_ERROR + "  " + exception.Message);
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/assets. Returns whatever asset model the user service builds for the
    /// tenant.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/assets")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(TenantAssetModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status401Unauthorized, type: typeof(UnauthorizedErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantAssetModel>> GetAssets(Guid tenantId)
    {
        try
        {
            // The result is nullable. It is passed to Ok unchanged, and with the default output
            // formatters ASP.NET Core writes a null value as 204 No Content rather than 404.
            TenantAssetModel? tenant = await _userService.GetAssets(tenantId);

            // Only the tenant id goes into the trace, not the asset model.
            _telemetry.TrackTrace(MessageConstants.GET_TENANT_ASSETS, MessageConstants.GET_TENANT_ASSETS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            // Both catch blocks in this action produce the JsonError body shape. Only the status
            // code differs between them.
            return Ok(tenant);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants with no route or query input. It can answer from a JSON list already placed on
    /// the request by earlier pipeline code, and otherwise from the tenant service.
    /// </summary>
    [HttpGet]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(List<TenantModel>))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<List<TenantModel>>> GetTenant()
    {
        try
        {
            // Starts as null so that the service fallback runs unless a usable list is found in
            // the request items.
            List<TenantModel>? tenant=null;
            // Reads a JSON string that something earlier in the request pipeline may have stored
            // under "adminTenants". The `as string` cast yields null both for a missing key and
            // for a value that is not a string.
            string? jsonTenant = HttpContext.Items["adminTenants"] as string;
            if (jsonTenant != null)
            {
                // Uses System.Text.Json, whose default property matching is case-sensitive, so the
                // stored JSON must use TenantModel's exact property names. "[]" gives an empty
                // list and "null" gives null. Malformed JSON throws, and the general catch turns
                // that into a 500.
                tenant = System.Text.Json.JsonSerializer.Deserialize<List<TenantModel>>(jsonTenant);
            }
            // An empty list is not null, so "[]" in the request items returns an empty 200 here
            // and never reaches the service.
            if (tenant != null)
            {
                // This short path returns before the telemetry call, so answers served from the
                // request items produce no trace.
                return Ok(tenant);
            }
            // Fallback when no usable list was stored on the request: the full tenant list comes
            // from the tenant service.
            IEnumerable<TenantModel> tenants = await _tenantService.GetTenants();

            // Only the count goes into the trace. For example, three tenants give the payload
            // {"oCount":3}. Count() walks the sequence once before it is serialized for the
            // response.
            _telemetry.TrackTrace(MessageConstants.GET_TENANTS, MessageConstants.GET_TENANTS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { oCount = tenants.Count() }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            // Returns the service's sequence as-is. The declared List<TenantModel> type only
            // documents the response shape.
            return Ok(tenants);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}. This overload of GetTenant is told apart from the list action by
    /// its route segment, not by its signature.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(TenantModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status401Unauthorized, type: typeof(UnauthorizedErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantModel>> GetTenant(Guid tenantId)
    {
        try
        {
            // The service may return null. Ok(null) is then written as 204 No Content by the
            // default formatters.
            TenantModel? tenant = await _tenantService.GetTenant(tenantId);

            // Serializes the whole tenant into the trace payload, so a null result is recorded as
            // the JSON literal null.
            _telemetry.TrackTrace(MessageConstants.GET_TENANT, MessageConstants.GET_TENANT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(tenant), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(tenant);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/users. pageNumber and pageSize have no source attribute and are
    /// inferred from the query string. When either is omitted, it binds to 0 without a 400, and the
    /// service decides what a zero page means. include, orderBy and order fall back to their enum
    /// defaults.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/users")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(List<UserDetailView>))]
    [ProducesResponseType(statusCode: StatusCodes.Status401Unauthorized, type: typeof(UnauthorizedErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<List<UserDetailView>>> GetUsers(int pageNumber, int pageSize, Guid tenantId, IncludeProps include = IncludeProps.none, OrderByProps orderBy = OrderByProps.UserId, OrderProps order = OrderProps.ASC)
    {
        try
        {
            // The service takes the include flags before the tenant id. The two Guid.Empty
            // arguments fill filters that this route does not expose.
            var result = await _userService.GetUsers(pageNumber, pageSize, include, tenantId, Guid.Empty, Guid.Empty, orderBy, order);

            // The full page of users is serialized into the trace, so the payload grows with
            // pageSize.
            _telemetry.TrackTrace(MessageConstants.GET_TENANT_USERS, MessageConstants.GET_TENANT_USERS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(result), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            // Returns the service result as built. Its runtime shape is whatever the user service
            // returns for the page.
            return Ok(result);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// POST /tenants. tenantName is a simple string, so it is read from the query string, not the
    /// body. Required makes a missing value fail validation with an automatic 400.
    /// </summary>
    [HttpPost]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status201Created, type: typeof(TenantModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status400BadRequest, type: typeof(BadRequestErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantModel>> CreateTenant([System.ComponentModel.DataAnnotations.Required] string tenantName)
    {
        try
        {
            // The service creates the tenant and returns the stored model. Its fields are taken as
            // the service builds them.
            TenantModel newTenant = await _tenantService.CreateTenant(tenantName);

            // The new tenant model is serialized whole into the trace.
            _telemetry.TrackTrace(MessageConstants.POST_TENANT, MessageConstants.POST_TENANT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(newTenant), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            // Passing null as the action name points the created-at link at this same action. The
            // response is 201 with the new tenant as its body.
            return CreatedAtAction(null, newTenant);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// PUT /tenants/{tenantId}?displayName=... Renames the tenant. The name comes from the query
    /// string, and a missing name fails validation before the service is called.
    /// </summary>
    [HttpPut]
    [Route("{tenantId}")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(TenantModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantModel>> UpdateTenant([System.ComponentModel.DataAnnotations.Required][FromRoute] Guid tenantId, [System.ComponentModel.DataAnnotations.Required][FromQuery] string displayName)
    {
        try
        {
            // The service returns the updated model, which is both traced and returned.
            TenantModel updatedTenant = await _tenantService.UpdateTenant(tenantId, displayName);

            _telemetry.TrackTrace(MessageConstants.PUT_TENANT, MessageConstants.PUT_TENANT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(updatedTenant), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(updatedTenant);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }
    /// <summary>
    /// PATCH /tenants/{tenantId}/themes/default. defaultThemeId is not required. When it is
    /// omitted, the Guid binds to Guid.Empty and that value is forwarded as-is, so the service
    /// decides what an empty theme id means.
    /// </summary>
    [HttpPatch]
    [Route("{tenantId}/themes/default")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(TenantModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantModel>> UpdateTenantTheme([System.ComponentModel.DataAnnotations.Required][FromRoute] Guid tenantId, [FromQuery][Optional] Guid defaultThemeId)
    {
        try
        {
            // The tenant id comes from the route and the theme id from the query string. Both go
            // to the service in that order.
            TenantModel updatedTenant = await _tenantService.UpdateDefaultTheme(tenantId, defaultThemeId);

            _telemetry.TrackTrace(MessageConstants.PATCH_TENANT_THEME, MessageConstants.PATCH_TENANT_THEME_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(updatedTenant), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(updatedTenant);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// POST /tenants/onboard. Takes the tenant's name and id from the query string, with
    /// onboardUser defaulting to disabled when it is omitted. The literal "onboard" segment
    /// outranks the {tenantId} templates in routing, so it is never bound as a tenant id.
    /// </summary>
    [HttpPost]
    [Route("onboard")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(TenantOnboardModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status409Conflict, type: typeof(ConflictErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantOnboardModel>> OnboardExistingTenant([System.ComponentModel.DataAnnotations.Required][FromQuery] string tenantName, [System.ComponentModel.DataAnnotations.Required][FromQuery] Guid tenantId, [System.ComponentModel.DataAnnotations.Required][FromQuery] OnboardUser onboardUser = OnboardUser.disabled)
    {
        try
        {
            // Onboarding runs first because the asset refresh that follows needs the tenant to be
            // known.
            TenantOnboardModel onboardedTenant = await _tenantService.OnboardExistingTenant(tenantName, tenantId, onboardUser);

            // If the refresh throws, the onboarding above is not undone here. The client gets an
            // error status for a tenant that has already been onboarded.
            await _userService.RefreshAssets(tenantId);

            // Uses the same telemetry name as CreateTenant, so creation and onboarding share one
            // trace event, told apart only by their payloads.
            _telemetry.TrackTrace(MessageConstants.POST_TENANT, MessageConstants.POST_TENANT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(onboardedTenant), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(onboardedTenant);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// POST /tenants/{tenantId}/users/onboard. It shares its method name with the query-based
    /// onboarding overload, and the two are separated by their routes. It calls
    /// OnboardExistingTenantUser and, unlike tenant onboarding, does no asset refresh afterwards.
    /// </summary>
    [HttpPost]
    [Route("{tenantId}/users/onboard")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(TenantOnboardModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantOnboardModel>> OnboardExistingTenant([System.ComponentModel.DataAnnotations.Required][FromRoute] Guid tenantId)
    {
        try
        {
            // The tenant id comes only from the route. No other input is taken.
            TenantOnboardModel onboardedTenant = await _tenantService.OnboardExistingTenantUser(tenantId);

            _telemetry.TrackTrace(MessageConstants.POST_USERS_OF_TENANT, MessageConstants.POST_USERS_OF_TENANT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(onboardedTenant), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(onboardedTenant);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/onboard/available. The literal route has precedence over {tenantId}/assets,
    /// which also has two segments, so these requests never reach the assets action.
    /// </summary>
    [HttpGet]
    [Route("onboard/available")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(List<TenantToOnboardModel>))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<List<TenantToOnboardModel>>> GetTenantsAvailableForOnboard()
    {
        try
        {
            List<TenantToOnboardModel> tenantsToOnboard = await _tenantService.GetTenantsForOnboard();

            // The anonymous object yields a payload such as {"Count":5}, so only the number of
            // candidates is traced.
            _telemetry.TrackTrace(MessageConstants.GET_TENANTS_TO_ONBOARD, MessageConstants.GET_TENANTS_TO_ONBOARD_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantsToOnboard.Count }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(tenantsToOnboard);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/onboard/name/{tenantName}/availability. Checks a proposed name for
    /// onboarding. Both values come from route segments.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/onboard/name/{tenantName}/availability")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(NameAvailability))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<NameAvailability>> TenantNameAvailability([System.ComponentModel.DataAnnotations.Required][FromRoute] Guid tenantId, [System.ComponentModel.DataAnnotations.Required][FromRoute] string tenantName)
    {
        try
        {
            // The tenant id and the candidate name are passed in route order to the service's
            // onboarding check.
            NameAvailability nameAvailability = await _tenantService.TenantNameAvailability(tenantId, tenantName);

            _telemetry.TrackTrace(MessageConstants.GET_TENANTS_ONBOARD_AVAILABLE, MessageConstants.GET_TENANTS_ONBOARD_AVAILABLE_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(nameAvailability), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(nameAvailability);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/update/name/{tenantName}/availability. This is the rename
    /// counterpart of the onboarding name check and is routed to a separate service method.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/update/name/{tenantName}/availability")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(NameAvailability))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<NameAvailability>> TenantUpdateNameAvailability([System.ComponentModel.DataAnnotations.Required][FromRoute] Guid tenantId, [System.ComponentModel.DataAnnotations.Required][FromRoute] string tenantName)
    {
        try
        {
            // The whole NameAvailability result is serialized into the trace, as in the onboarding
            // check.
            NameAvailability nameAvailability = await _tenantService.TenantUpdateNameAvailability(tenantId, tenantName);

            _telemetry.TrackTrace(MessageConstants.GET_TENANTS_UPDATE_NAME_AVAILABLE, MessageConstants.GET_TENANTS_UPDATE_NAME_AVAILABLE_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(nameAvailability), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(nameAvailability);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// DELETE /tenants/{tenantId}. Answers with a fixed message, not the deleted tenant.
    /// </summary>
    [HttpDelete]
    [Route("{tenantId}")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(ResponseModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ResponseModel>> DeleteTenant([System.ComponentModel.DataAnnotations.Required][FromRoute] Guid tenantId)
    {
        try
        {
            // The trace and the success response below are produced only when this call returns
            // without throwing.
            await _tenantService.DeleteTenant(tenantId);

            _telemetry.TrackTrace(MessageConstants.DELETE_TENANT, MessageConstants.DELETE_TENANT_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(JsonResponseHandler.OkResponse(MessageConstants.DELETED_TENANT));
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// POST /tenants/{tenantId}/reports/{reportId}/bind?datasetId=... Binds a dataset to a report
    /// for the tenant.
    /// </summary>
    [HttpPost]
    [Route("{tenantId}/reports/{reportId}/bind")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(ResponseModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status401Unauthorized, type: typeof(UnauthorizedErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ResponseModel>> BindDataset([System.ComponentModel.DataAnnotations.Required][FromRoute] Guid tenantId, [System.ComponentModel.DataAnnotations.Required][FromRoute] Guid reportId, [System.ComponentModel.DataAnnotations.Required][FromQuery] Guid datasetId)
    {
        try
        {
            // The service takes the report id first and the tenant id last, which is not the route
            // order. Keep this order if the signature is touched.
            await _tenantService.BindDataset(reportId, datasetId, tenantId);

            // All three ids are traced together so that a single event identifies the binding.
            _telemetry.TrackTrace(MessageConstants.POST_BIND_DATASET, MessageConstants.POST_BIND_DATASET_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId, reportId, datasetId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(JsonResponseHandler.OkResponse(MessageConstants.DATASET_BIND_SUCCESS));
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/bind. Lists all bindings the service holds for the tenant.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/bind")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(List<BindingModelGet>))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<List<BindingModelGet>>> GetBindDatasets(Guid tenantId)
    {
        try
        {
            // Only the tenant id goes to the service. The trace below also records just the tenant
            // id.
            List<BindingModelGet> binding = await _tenantService.GetBindedDatasets(tenantId);

            _telemetry.TrackTrace(MessageConstants.GET_BIND_DATASETS, MessageConstants.GET_BIND_DATASET_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(binding);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/reports/{reportId}/bind. Fetches the binding for a single report.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/reports/{reportId}/bind")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(BindingModelGet))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<BindingModelGet>> GetBindDataset(Guid tenantId, Guid reportId)
    {
        try
        {
            // The report id comes before the tenant id in the service call, matching the ordering
            // used by BindDataset.
            BindingModelGet bindedDataset = await _tenantService.GetBindedDataset(reportId, tenantId);

            _telemetry.TrackTrace(MessageConstants.GET_BIND_DATASET, MessageConstants.GET_BIND_DATASET_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId, reportId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(bindedDataset);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/roles. role is an optional query filter that defaults to Roles.All
    /// when omitted.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/roles")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(List<TenantAdminModel>))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<List<TenantAdminModel>>> GetTenantLevelUsers([FromRoute] Guid tenantId, [FromQuery] Roles role = Roles.All)
    {
        try
        {
            // Both the tenant id and the role filter are forwarded. The trace records only the
            // tenant id, not the filter.
            List<TenantAdminModel> admins = await _tenantService.GetTenantLevelUsers(tenantId, role);

            _telemetry.TrackTrace(MessageConstants.GET_TENANT_OWNER, MessageConstants.GET_TENANT_OWNER_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(admins);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// POST /tenants/{tenantId}/users/{userId}/roles?role=... Grants a tenant-level role and
    /// answers 201.
    /// </summary>
    [HttpPost]
    [Route("{tenantId}/users/{userId}/roles")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status201Created, type: typeof(TenantAdminRequest))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantAdminRequest>> AssignTenantLevelAccess([FromRoute][System.ComponentModel.DataAnnotations.Required] Guid tenantId, [FromRoute][System.ComponentModel.DataAnnotations.Required] Guid userId, [FromQuery][System.ComponentModel.DataAnnotations.Required] DefaultRoles role)
    {
        try
        {
            // The service returns the stored request model, which becomes the 201 body.
            TenantAdminRequest tenantAdminRequest = await _tenantService.AssignTenantLevelAccess(tenantId, userId, role);

            // The tenant, user and role are traced together, with the enum role serialized by
            // Newtonsoft's defaults.
            _telemetry.TrackTrace(MessageConstants.POST_TENANT_OWNER, MessageConstants.POST_TENANT_OWNER_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId, userId, role }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            // As in CreateTenant, a null action name points the created-at link at this action.
            return CreatedAtAction(null, tenantAdminRequest);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// PUT on the same route as the assign action. It changes an existing tenant-level role and
    /// answers 200 instead of 201.
    /// </summary>
    [HttpPut]
    [Route("{tenantId}/users/{userId}/roles")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(TenantAdminRequest))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<TenantAdminRequest>> UpdateTenantLevelAccess([FromRoute][System.ComponentModel.DataAnnotations.Required] Guid tenantId, [FromRoute][System.ComponentModel.DataAnnotations.Required] Guid userId, [FromQuery][System.ComponentModel.DataAnnotations.Required] DefaultRoles role)
    {
        try
        {
            // The argument order matches AssignTenantLevelAccess, so the two service methods take
            // the same inputs.
            TenantAdminRequest tenantAdminRequest = await _tenantService.UpdateTenantLevelAccess(tenantId, userId, role);

            // Uses the same telemetry name and payload shape as the assign action, so the trace
            // alone does not tell assign from update.
            _telemetry.TrackTrace(MessageConstants.POST_TENANT_OWNER, MessageConstants.POST_TENANT_OWNER_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId, userId, role }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(tenantAdminRequest);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// DELETE on the same roles route. tenantId has no Required attribute, but it is still
    /// mandatory because it is a segment of the route template.
    /// </summary>
    [HttpDelete]
    [Route("{tenantId}/users/{userId}/roles")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(ResponseModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ResponseModel>> RevokeTenantLevelAccess([FromRoute] Guid tenantId, [FromRoute][System.ComponentModel.DataAnnotations.Required] Guid userId)
    {
        try
        {
            // Removes the user's tenant-level access. The response below carries only a fixed
            // message.
            await _tenantService.RevokeTenantLevelAccess(tenantId, userId);

            // Only the tenant id is traced, not the user id.
            _telemetry.TrackTrace(MessageConstants.DELETE_TENANT_OWNER, MessageConstants.DELETE_TENANT_OWNER_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(new { tenantId }), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(JsonResponseHandler.OkResponse(MessageConstants.DELETE_TENANT_ADMIN_SUCCESS));
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/{tenantId}/onboard/users/details. The tenant id is inferred from the route.
    /// </summary>
    [HttpGet]
    [Route("{tenantId}/onboard/users/details")]
    [MapToApiVersion(1.0)]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(UserToOnboardDetails))]
    [ProducesResponseType(statusCode: StatusCodes.Status401Unauthorized, type: typeof(UnauthorizedErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<UserToOnboardDetails>> GetUserToOnboardDetails(Guid tenantId)
    {
        try
        {
            UserToOnboardDetails result = await _tenantService.GetUserToOnboardDetails(tenantId);

            // The full details object returned by the service is serialized into the trace.
            _telemetry.TrackTrace(MessageConstants.ONBOARD_USER_DETAILS, MessageConstants.ONBOARD_USER_DETAILS_MESSAGE, null, HttpContext.Features.Get<RequestTelemetry>()!.Id, Newtonsoft.Json.JsonConvert.SerializeObject(result), User.FindFirst(MessageConstants.OBJECT_ID_TOKEN_KEY).Value);

            return Ok(result);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/get_all_service_principle_profileid. IgnoreApi hides it from the API explorer,
    /// so it does not appear in the generated API description. The literal segment outranks
    /// {tenantId} for GET requests.
    /// </summary>
    [HttpGet("get_all_service_principle_profileid")]
    [MapToApiVersion(1.0)]
    [ApiExplorerSettings(IgnoreApi = true)]
    [ExcludeFromCodeCoverage]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(ServicePrincipalProfiles))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ServicePrincipalProfiles>> GetAllServicePrincipleProfileId()
    {
        try
        {
            // This action and the two below it write no telemetry trace. Their failures appear
            // only in the logger.
            ServicePrincipalProfiles allServicePrincipleProfileId = await _tenantService.GetAllServicePrincipleProfileId();

            return Ok(allServicePrincipleProfileId);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// DELETE /tenants/delete_service_principle_profileid. The profile id is read from the query
    /// string and is not required, so omitting it binds Guid.Empty, which is forwarded to the
    /// service.
    /// </summary>
    [HttpDelete("delete_service_principle_profileid")]
    [MapToApiVersion(1.0)]
    [ApiExplorerSettings(IgnoreApi = true)]
    [ExcludeFromCodeCoverage]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(ResponseModel))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<ResponseModel>> DeleteServicePrincipleProfileId(Guid servicePrincipleProfileId)
    {
        try
        {
            // Answers with a fixed message once the service returns.
            await _tenantService.DeleteServicePrincipleProfileId(servicePrincipleProfileId);

            return Ok(JsonResponseHandler.OkResponse(MessageConstants.DELETED_SERVICE_PRINCIPLE_PROFILE));
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }

    /// <summary>
    /// GET /tenants/get_workspace_missing_from_db?servicePrincipleProfileId=... Returns the Groups
    /// model from the service unchanged.
    /// </summary>
    [HttpGet("get_workspace_missing_from_db")]
    [MapToApiVersion(1.0)]
    [ApiExplorerSettings(IgnoreApi = true)]
    [ExcludeFromCodeCoverage]
    [ProducesResponseType(statusCode: StatusCodes.Status200OK, type: typeof(Groups))]
    [ProducesResponseType(statusCode: StatusCodes.Status404NotFound, type: typeof(NotFoundErrorResponse))]
    [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError, type: typeof(InternalServerErrorResponse))]
    public async Task<ActionResult<Groups>> GetWorkspaceForMissingDataInDB(Guid servicePrincipleProfileId)
    {
        try
        {
            // As in the delete action above, a missing profile id reaches the service as
            // Guid.Empty.
            Groups groups = await _tenantService.GetWorkspaceForMissingDataInDB(servicePrincipleProfileId);

            return Ok(groups);
        }
        catch (HttpRequestException exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(Convert.ToInt32(exception.StatusCode ?? HttpStatusCode.InternalServerError), JsonResponseHandler.JsonError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception.Message);
            return StatusCode(StatusCodes.Status500InternalServerError, JsonResponseHandler.JsonError(exception));
        }
    }
}
