/*
 * Converts exceptions and success messages into ErrorResponse and ResponseModel objects that carry
 * a message and a numeric HTTP status code.
 */
using TELTARO.BIHub.API.Model;
using static System.Net.Mime.MediaTypeNames;
using System.Net;

namespace TELTARO.BIHub.API.Common
{
    public static class JsonResponseHandler
    {
        public static ErrorResponse JsonError(HttpRequestException ex)
        {
            var error = new ErrorResponse
            {

                ErrorMessage = ex.Message,
                StatusCode = Convert.ToInt32(ex.StatusCode ?? HttpStatusCode.InternalServerError)
            };
            return error;
        }

        /// <summary>
        /// Any other exception maps to 500 regardless of type.
        /// </summary>
        public static ErrorResponse JsonError(Exception ex)
        {
            var error = new ErrorResponse
            {

                ErrorMessage = ex.Message,
                StatusCode = Convert.ToInt32(HttpStatusCode.InternalServerError)
            };
            return error;
        }

        /// <summary>
        /// Success responses carry 200.
        /// </summary>
        public static ResponseModel OkResponse(string message)
        {
            var response = new ResponseModel
            {

                Message = message,
                StatusCode = StatusCodes.Status200OK
            };
            return response;
        }
    }
}
