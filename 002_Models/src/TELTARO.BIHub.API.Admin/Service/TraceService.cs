/*
 * Passes trace log entries to the trace repository without awaiting or changing them.
 */
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Service;
public class TraceService : ITraceService
{
    private ITraceRepository _traceRepository;
    public TraceService(ITraceRepository traceRepository)
    {
        _traceRepository = traceRepository;
    }

    public void LogTrace(TraceLog traceData)
    {
        _traceRepository.LogTrace(traceData);
    }
}
