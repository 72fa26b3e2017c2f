using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Service;
public class TraceService : ITraceService
{
    private ITraceRepository _usageRepository;
    public TraceService(ITraceRepository usageRepository)
    {
        _usageRepository = usageRepository;
    }

    public void LogTrace(TraceLog traceData)
    {
        _usageRepository.LogTrace(traceData);
    }
}
