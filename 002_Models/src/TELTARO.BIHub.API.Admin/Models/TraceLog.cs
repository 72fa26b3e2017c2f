/*
 * A trace entry with event, message, trace and optional parent identifiers, request body fields as
 * string pairs, and authUserId.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class TraceLog
    {
        public string TraceEvent { get; set; }

        public string TraceMessage { get; set; }

        public string TraceId { get; set; }

        public string? ParentId { get; set; }

        public IDictionary<string, string> RequestBody { get; set; }

        public string authUserId { get; set; }

    }
}
