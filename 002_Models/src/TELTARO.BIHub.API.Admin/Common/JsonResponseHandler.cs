/*
 * Static helpers that build the bodies the controllers return: ErrorResponse pairs an exception's
 * message or a given message with a numeric HTTP status, and ResponseModel pairs a message with
 * 200 or 201. The status stored in the body is only data; the caller sets the real response status
 * separately.
 */
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.AspNetCore.Http;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Common
{
    public static class JsonResponseHandler
    {
        public static ErrorResponse JsonError(HttpRequestException ex)
        {
            ErrorResponse errorResponse = new()
            {
                ErrorMessage = ex.Message,
                StatusCode = Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError)
            };
            return errorResponse;
        }

        /// <summary>
        /// Any other exception type maps to 500.
        /// </summary>
        public static ErrorResponse JsonError(Exception ex)
        {
            ErrorResponse errorResponse = new()
            {
                ErrorMessage = ex.Message,
                StatusCode = Convert.ToInt32(HttpStatusCode.InternalServerError)
            };
            return errorResponse;
        }

        public static ErrorResponse JsonError(string message, HttpStatusCode status)
        {
            ErrorResponse errorResponse = new()
            {
                ErrorMessage = message,
                StatusCode = Convert.ToInt32(status)
            };
            return errorResponse;
        }

        public static ResponseModel OkResponse(string message)
        {
            ResponseModel okResponse = new()
            {
                Message  = message,
                StatusCode = StatusCodes.Status200OK
            };
            return okResponse;
        }

        public static ResponseModel CreatedResponse(string message)
        {
            ResponseModel createdResponse = new()
            {
                Message = message,
                StatusCode = StatusCodes.Status201Created
            };
            return createdResponse;
        }
    }
}
