/*
 * Writes one trace entry per call through ACTIVITY_LOG_SP with statement type INSERT. Each
 * TraceLog field maps to a named parameter, and the request body is stored as JSON text.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Newtonsoft.Json;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class TraceRepository : ITraceRepository
    {
        private readonly IExecuteProcedure _executeProcedure;

        public TraceRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }

        public async Task LogTrace(TraceLog traceData)
        {
            Dictionary<string, object> parameters = new()
            {
                { "@TraceEvent", traceData.TraceEvent },
                { "@TraceMessage", traceData.TraceMessage },
                { "@TraceId", traceData.TraceId },
                { "@ParentId", traceData.ParentId },
                { "@RequestBody", JsonConvert.SerializeObject(traceData.RequestBody) },
                { "@AuthUserId", traceData.authUserId },
                { "@StatementType", SQLConstants.INSERT }
            };

            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.ACTIVITY_LOG_SP);
        }
    }
}
