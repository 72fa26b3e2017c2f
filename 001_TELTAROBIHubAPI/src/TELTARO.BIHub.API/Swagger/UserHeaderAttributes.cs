using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using TELTARO.BIHub.API.Common;

namespace TELTARO.BIHub.API.Swagger
{
    /// <summary>
    /// Takes the user id from the UserId header, or else from the token's object id claim, into the request context.
    /// </summary>
    public class UserIdHeaderAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context) =>
            UtilityService.TakeFromRequest(context, UtilityService.USER_ID, MessageConstants.OBJECT_ID_TOKEN_KEY, MessageConstants.USER_ID_NULL_IN_HEADER);
    }

    /// <summary>
    /// Takes the user email from the UserEmail header, or else from the token's email claim, into the request context.
    /// </summary>
    public class UserEmailHeaderAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context) =>
            UtilityService.TakeFromRequest(context, UtilityService.USER_EMAIL, System.Security.Claims.ClaimTypes.Email, MessageConstants.USER_EMAIL_NULL_IN_HEADER);
    }
}
