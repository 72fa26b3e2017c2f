/*
 * LogTrace returns void, so callers cannot await it or observe its completion.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ITraceService
    {
        void LogTrace(TraceLog traceData);
    }
}
