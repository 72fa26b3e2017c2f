/*
 * Builds a readable error text from a failed REST call by parsing its response body as a JSON
 * object and preferring error.message, then error.code with the exception message, and falling
 * back to the exception message alone when the body will not parse.
 */
using Microsoft.Rest;
using System.Text.Json;
using Json = Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace TELTARO.BIHub.API.Admin.Common
{
    public static class ResponseHandler
    {
        public static string GetErrorMessage(HttpOperationException ex)
        {
            string errorMessage;
            string? JsonMessageString = (ex.Response as HttpMessageWrapper)?.Content;

            dynamic parsedObject;
            try
            {
                parsedObject = Json.JObject.Parse(JsonMessageString ?? string.Empty);
            }
            catch (JsonReaderException)
            {
                return ex.Message;
            }

            if (parsedObject?.error?.message != null)
            {
                errorMessage = parsedObject.error.message;
            }
            else
            {
                // With no error.message present, a body such as {"error":{"code":"X"}} yields "X -
                // " followed by the exception message.
                errorMessage = parsedObject?.error?.code + " - " + ex.Message;
            }

            return errorMessage;
        }
    }
}
