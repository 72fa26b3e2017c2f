using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using TELTARO.BIHub.API.Common;

namespace TELTARO.BIHub.API.Swagger
{
    /// <summary>
    /// Takes the user id from the token's object id claim, or else from the UserId header, into the request context.
    /// </summary>
    public class UserIdHeaderAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// The helper is given the context key, the claim to read first, and the message to use
        /// when neither the claim nor the header supplies a value.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext context) =>
            UtilityService.TakeFromRequest(context, UtilityService.USER_ID, MessageConstants.OBJECT_ID_TOKEN_KEY, MessageConstants.USER_ID_NULL_IN_HEADER);
    }

    /// <summary>
    /// Takes the user email from the token's email claim, or else from the UserEmail header, into the request context.
    /// </summary>
    public class UserEmailHeaderAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context) =>
            UtilityService.TakeFromRequest(context, UtilityService.USER_EMAIL, System.Security.Claims.ClaimTypes.Email, MessageConstants.USER_EMAIL_NULL_IN_HEADER);
    }
}
