using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Newtonsoft.Json;

namespace TELTARO.BIHub.API.Admin.Repository;

public class TraceRepository : ITraceRepository
{
    private readonly ICustomTelemetry _telemetry;

    public TraceRepository(ICustomTelemetry telemetry)
    {
        _telemetry = telemetry;
    }

    public Task LogTrace(TraceLog traceData)
    {
        _telemetry.TrackTrace(traceData.TraceEvent, traceData.TraceMessage, traceData.TraceId, traceData.ParentId,
            JsonConvert.SerializeObject(traceData.RequestBody), traceData.authUserId);
        return Task.CompletedTask;
    }
}
