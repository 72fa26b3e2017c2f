/*
 * Puts every request behind a license check against a remote license service, using the configured
 * license ID and tenant ID. When the check fails, it stops the pipeline and returns the service's
 * status code and body. Results are remembered at two levels. The instance fields isExpired,
 * nextValidationTime and licenseValidateResult carry over between requests and skip the check for
 * a day after a success. A private MemoryCache keyed by license ID holds any result, success or
 * failure, for one hour.
 */
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.Extensions.Caching.Memory;
using System.Text.Json;

namespace TELTARO.BIHub.API.Admin.Middlewares
{
    /// <summary>
    /// License validator middleware
    /// </summary>
    class LicenseValidator
    {
        private readonly RequestDelegate _next;
        /// <summary>
        /// Set one day ahead after a successful remote call; until then the check is skipped while
        /// isExpired is false and a result is held.
        /// </summary>
        private DateTime nextValidationTime;
        /// <summary>
        /// Starts true so the first request always validates; only a successful remote call sets it
        /// false.
        /// </summary>
        bool isExpired = true;
        /// <summary>
        /// Filled either by the remote call or, through TryGetValue, from the cache.
        /// </summary>
        private ResponseModel licenseValidateResult;
        /// <summary>
        /// Created by this instance, so cached results live only here and are not shared with any
        /// other cache in the application.
        /// </summary>
        private MemoryCache cache;
        private IConfiguration _configuration;

        /// <summary>
        /// License validator
        /// </summary>
        /// <param name="next"></param>
        /// <param name="configuration"></param>
        public LicenseValidator(RequestDelegate next, IConfiguration configuration)
        {
            _next = next;
            cache = new MemoryCache(new MemoryCacheOptions());
            _configuration = configuration;
        }

        /// <summary>
        /// Implemented license validation
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {
            // Example: a success at 09:00 sets nextValidationTime to 09:00 the next day. Requests
            // until then go straight to _next, even though the cache entry expires at 10:00.
            if (isExpired || nextValidationTime < DateTime.UtcNow || licenseValidateResult == null)
            {
                string licenseID = _configuration["LicenseID"];

                //check in cache - if license result not exists in cache - than make call to service
                if (!cache.TryGetValue(licenseID, out licenseValidateResult))
                {
                    // The camel-case policy lets the service's camelCase JSON names map onto the
                    // ResponseModel properties.
                    var options = new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    };

                    //get license validation originizaion URL based on environment key
                    var licenseOriginUrl = "https://licenses.example/license/";
                    // Only the exact value Development selects the development host; any other or
                    // missing value keeps the default.
                    if (_configuration["Environment"] == "Development")
                    {
                        licenseOriginUrl = "https://licenses-dev.example/license/";
                    }

                    var client = new HttpClient();
                    // The Origin header is rebuilt from this request's scheme and Host header, so
                    // the license service sees the host the client called.
                    client.DefaultRequestHeaders.Add("Origin", context.Request.Scheme + "://" + context.Request.Headers["Host"].ToString());
                    // The URL is the base, then the license ID, then /validate with the tenant ID
                    // as the customerId query value.
                    HttpResponseMessage response = await client.GetAsync(string.Format("{0}{1}/validate?customerId={2}", licenseOriginUrl, _configuration["LicenseID"], _configuration["TenantId"]));
                    string apiResponse = await response.Content.ReadAsStringAsync();

                    // The body is deserialized whatever the status, so an error body from the
                    // service becomes the response sent to the client.
                    licenseValidateResult = JsonSerializer.Deserialize<ResponseModel>(apiResponse, options);

                    //set result into cache
                    cache.Set(licenseID, licenseValidateResult, TimeSpan.FromHours(1));

                    // The result is cached before this check, so a failure is also replayed from
                    // the cache branch for the next hour.
                    if (!response.IsSuccessStatusCode)
                    {
                        isExpired = true;
                        context.Response.StatusCode = Convert.ToInt32(response.StatusCode);
                        await context.Response.WriteAsJsonAsync(licenseValidateResult);
                        return;
                    }
                    else
                    {
                        // Only a success schedules the next full check, one day ahead.
                        nextValidationTime = DateTime.UtcNow.AddDays(1);
                    }

                    isExpired = false;
                }
                else
                {
                    //get result from cache
                    ResponseModel cachedResponse = cache.Get<ResponseModel>(licenseID);

                    //license validation error
                    if (cachedResponse.StatusCode != 200)
                    {
                        // A cached failure is replayed without calling the service. A cached 200
                        // falls through to _next but leaves the fields unchanged, so the cache is
                        // checked on every request until the entry expires and a remote call
                        // updates them.
                        isExpired = true;
                        context.Response.StatusCode = Convert.ToInt32(cachedResponse.StatusCode);
                        await context.Response.WriteAsJsonAsync(cachedResponse);
                        return;
                    }
                }
            }

            // Reached when the check was skipped, the remote call succeeded or the cached result
            // is a 200.
            await _next.Invoke(context);
        }
    }
}
