/*
 * Turns a failed Power BI call into a readable message, taken from the JSON error body where one
 * exists and otherwise from the exception text.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELTARO.BIHub.API.Common
{
    public static class ResponseHandler
    {
        public static string GetErrorMessage(HttpOperationException ex)
        {
            string errorMessage;
            dynamic errJson;
            try
            {
                errJson = JObject.Parse(ex.Response.Content);
            }
            catch (JsonReaderException)
            {
                return ex.Message;
            }
            if (errJson.error?.message != null)
            {
                errorMessage = errJson.error.message;
            }
            else
            {
                // Without error.message the result is "code - exception message"; if the code is
                // also missing, the text starts with " - ".
                errorMessage = errJson.error?.code +
                    " - " + ex.Message;
            }
            return errorMessage;
        }
    }
}
