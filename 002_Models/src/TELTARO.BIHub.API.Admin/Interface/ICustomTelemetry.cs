/*
 * Records one trace event with its message, trace and parent ids, request body and user id.
 */
namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ICustomTelemetry
    {
        void TrackTrace(string eventName, string message, string traceId, string parentId, string requestBody, string authUserId);
    }
}
