/*
 * Stored definition of a scheduled report email: the report with optional bookmark or page, its
 * creator, the subscriber list, subject and body text, an active flag and a start and end window.
 */
using System.Collections.Generic;

namespace TELTARO.BIHub.EmailService.Models
{
    public class ReportSubscription
    {
        public Guid ReportSubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public Guid ReportId { get; set; }
        public string? BookmarkState { get; set; }
        public Guid CreatedByUserId { get; set; }
        public string CreatedByUserEmail { get; set; }
        public string Schedule { get; set; } 
        public List<string> Subscribers { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public bool IsActive { get; set; }
        public string? ReportPageName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        /// <summary>
        /// The zone name is held as a separate string beside the start and end times.
        /// </summary>
        public string TimeZone { get; set; }
    }

}
