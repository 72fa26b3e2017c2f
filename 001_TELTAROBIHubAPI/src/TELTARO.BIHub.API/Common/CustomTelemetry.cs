/*
 * Sends Information-level trace messages to Application Insights through one TelemetryClient built
 * from the ApplicationInsights:ConnectionString setting. Each TrackTrace call rewrites the
 * client's shared operation context before sending. The id, name and parent it sets therefore
 * apply to that trace and stay on the client for anything later sent through this instance.
 */
using TELTARO.BIHub.API.Interface;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.Diagnostics.CodeAnalysis;

namespace TELTARO.BIHub.API.Common
{
    [ExcludeFromCodeCoverage]
    public class CustomTelemetry : ICustomTelemetry
    {
        TelemetryClient _telemetry;
        public CustomTelemetry(IConfiguration configuration)
        {
            _telemetry = new TelemetryClient(new TelemetryConfiguration
            {
                ConnectionString = configuration["ApplicationInsights:ConnectionString"]
            });
        }
        public void TrackTrace(string eventName, string message, string traceId, string parentId, string requestBody, string authUserId)
        {
            // A null or empty traceId leaves the operation id from the previous call in place
            // instead of clearing it.
            if (!traceId.IsNullOrEmpty())
            {
                _telemetry.Context.Operation.Id = traceId;
            }
            _telemetry.Context.Operation.Name = eventName;
            // Name and ParentId are overwritten on every call, even with null, unlike the id
            // above.
            _telemetry.Context.Operation.ParentId = parentId;

            // Global properties are only ever added, never replaced. The first non-empty
            // requestBody therefore stays attached to every later trace from this instance.
            if (!_telemetry.Context.GlobalProperties.ContainsKey("requestBody") && !requestBody.IsNullOrEmpty())
            {
                _telemetry.Context.GlobalProperties.Add("requestBody", requestBody);
            }
            if (!_telemetry.Context.GlobalProperties.ContainsKey("Authorized User Id") && !authUserId.IsNullOrEmpty())
            {
                _telemetry.Context.GlobalProperties.Add("Authorized User Id", authUserId);
            }

            _telemetry.TrackTrace(message, Microsoft.ApplicationInsights.DataContracts.SeverityLevel.Information);
        }
    }
}
