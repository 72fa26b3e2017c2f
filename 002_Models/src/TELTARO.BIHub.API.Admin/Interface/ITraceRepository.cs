/*
 * Stores one TraceLog entry; unlike ITraceService, the call is awaitable.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ITraceRepository
    {
        Task LogTrace(TraceLog traceData);
    }
}
