/*
 * Sends Application Insights trace messages tagged with an operation id, name and parent id, and
 * with the request body and user id as global properties. One TelemetryClient lives in a mutable
 * field and is reused across calls. Global properties are only ever added, never overwritten, so a
 * client that already carries a request body is replaced before the next trace.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Configuration;
using TELTARO.BIHub.API.Admin.Interface;
using System.Diagnostics.CodeAnalysis;
using Microsoft.IdentityModel.Tokens;
namespace TELTARO.BIHub.API.Admin.Common
{
    [ExcludeFromCodeCoverage]
    public class CustomTelemetry:ICustomTelemetry
    {
        private TelemetryClient _telemetry;
        private readonly string _connectionString;
        public CustomTelemetry(IConfiguration configuration)
        {
            
            _connectionString = configuration["ApplicationInsights:ConnectionString"];
            _telemetry = new TelemetryClient(new TelemetryConfiguration() { ConnectionString = _connectionString });
        }
        public void TrackTrace(string eventName, string message, string? traceId, string? parentId, string? requestBody, string? authUserId)
        {
            // Replacing the client clears both global properties; if the previous call set a user
            // id but no request body, the old client and its user id are kept.
            if (_telemetry.Context.GlobalProperties.ContainsKey("requestBody"))
            {
                _telemetry = new TelemetryClient(new TelemetryConfiguration() { ConnectionString = _connectionString });
            }

            // When traceId is null or empty, the client's current operation id is left as it is.
            if (!traceId.IsNullOrEmpty())
            {
                _telemetry.Context.Operation.Id = traceId;
            }
            _telemetry.Context.Operation.Name = eventName;
            _telemetry.Context.Operation.ParentId = parentId;

            if (!_telemetry.Context.GlobalProperties.ContainsKey("requestBody") && !requestBody.IsNullOrEmpty())
            {
                _telemetry.Context.GlobalProperties.Add("requestBody", requestBody);
            }

            // Dictionary Add throws on a duplicate key, so the user id is added only when absent;
            // once set, later calls on the same client do not change it.
            if (!_telemetry.Context.GlobalProperties.ContainsKey("Authorized User Id") && !authUserId.IsNullOrEmpty())
            {
                _telemetry.Context.GlobalProperties.Add("Authorized User Id", authUserId);
            }

            _telemetry.TrackTrace(message, SeverityLevel.Information);
        }
    }
}
