/*
 * Copies the user id or email from the request into HttpContext.Items during an action filter,
 * then reads it back later in the same request. TakeFromRequest must run before GetUserId or
 * GetUserEmail, or those throw a 400 HttpRequestException. The name passed as the header is also
 * the Items key, so USER_ID and USER_EMAIL serve both roles.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Net;

namespace TELTARO.BIHub.API.Common
{
    /// <summary>
    /// Hands the user id and email that the UserIdHeader and UserEmailHeader attributes took from the request to the controllers.
    /// </summary>
    public class UtilityService
    {
        public const string USER_ID = "UserId";
        public const string USER_EMAIL = "UserEmail";
        private readonly IHttpContextAccessor _httpContextAccessor;

        public UtilityService(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetUserId() => FromContext(USER_ID, MessageConstants.USER_ID_NF_CONTEXT);

        public string GetUserEmail() => FromContext(USER_EMAIL, MessageConstants.USER_EMAIL_NF_CONTEXT);

        private string FromContext(string key, string notFoundMessage) =>
            _httpContextAccessor.HttpContext?.Items[key] as string
            ?? throw new HttpRequestException(notFoundMessage, null, HttpStatusCode.BadRequest);

        public static void TakeFromRequest(ActionExecutingContext context, string header, string claimType, string nullMessage)
        {
            var httpContext = context.HttpContext;
            // A claim on the signed-in principal wins over the header, which is read only when the
            // claim is missing or blank.
            string value = httpContext.User.FindFirst(claimType)?.Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                value = httpContext.Request.Headers[header].FirstOrDefault();
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                // Setting Result short-circuits the action, so nothing is stored in Items and the
                // action does not run.
                context.Result = new BadRequestObjectResult(new ErrorResponse { ErrorMessage = nullMessage, StatusCode = (int)HttpStatusCode.BadRequest });
                return;
            }
            httpContext.Items[header] = value;
        }
    }
}
