/*
 * Provides extension helpers that check a colour string, throwing a BadRequest
 * HttpRequestException when it is invalid, and that map an integer to a nullable HttpStatusCode.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text.RegularExpressions;

namespace TELTARO.BIHub.API.Admin.Common
{
    [ExcludeFromCodeCoverage]
    internal static class Utils
    {
        // Check of hex code is valid
        internal static void ValidateHexCode(this string color)
        {
            // Accepts '#' followed by 3, 4, 6 or 8 hex digits: '#fff' and '#11223344' pass, while
            // '#12345' fails.
            Regex regex = new Regex("^#(?:(?:[0-9a-fA-F]{3}){1,2}|(?:[0-9a-fA-F]{4}){1,2})$");
            if (!regex.IsMatch(color))
            {
                throw new HttpRequestException(color + " is not a valid hex code", null, HttpStatusCode.BadRequest);
            }
        }

        //to convert int to enum
        internal static HttpStatusCode? GetHttpStatusCode(this int status)
        {
            // Integers with no named member, such as 299, give null.
            if (Enum.IsDefined(typeof(HttpStatusCode), status))
            {
                return (HttpStatusCode?)Enum.ToObject(typeof(HttpStatusCode), status);
            }
            return null;
        }
    }
}
