/*
 * Body of a subscription create or update request. Its property names match the SQL parameters in
 * SQLConstants, such as @StartDateTime.
 */
namespace TELTARO.BIHub.API.Model
{
    public class ReportSubscriptionPost
    {
        public string SubscriptionName { get; set; }
        /// <summary>
        /// Bookmark state and page name may be null, unlike the other text fields.
        /// </summary>
        public string? BookmarkState { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public List<string> Subscribers { get; set; }
        public string Schedule { get; set; }
        public bool IsActive { get; set; }
        public string? ReportPageName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string TimeZone { get; set; }
    }
}
