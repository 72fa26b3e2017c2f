/*
 * Gives the email service its SQL names and log messages. SQLConstants inherits all user API and
 * Admin API SQL names and adds none. MessageConstants adds four texts of its own and copies the
 * rest from the user API's MessageConstants through the Shared alias. The copies are static
 * readonly fields set when the type initializes, so they keep the shared values read at that
 * moment.
 */
using Shared = TELTARO.BIHub.API.Common.MessageConstants;

namespace TELTARO.BIHub.EmailService.Constants
{
    /// <summary>The SQL names of the user API (and, through it, of the Admin API).</summary>
    public class SQLConstants : TELTARO.BIHub.API.Common.SQLConstants { }

    /// <summary>The user API's messages that the email service uses, and the email service's own log texts.</summary>
    public static class MessageConstants
    {
        /// <summary>
        /// This starts with a space so it reads after a count, as in "12 report subscriptions read
        /// from the database".
        /// </summary>
        public static readonly string SUBSCRIPTIONS_FROM_DB = " report subscriptions read from the database";
        /// <summary>
        /// These three end with a space, so a value appended after them, such as a recipient after
        /// MAIL_SENT, stays separated from the text.
        /// </summary>
        public static readonly string SUBSCRIPTIONS_TO_BE_SENT = "Report subscriptions due now: ";
        public static readonly string EXPORT_SUCCESS = "Report exported and stored: ";
        public static readonly string MAIL_SENT = "Mail sent to ";
        public static readonly string ALL_MAIL_SEND_SUCCESS = Shared.ALL_MAIL_SEND_SUCCESS;
        public static readonly string MAIL_SEND_FAILED = Shared.MAIL_SEND_FAILED;
        public static readonly string PAGINATED_REPORT = Shared.PAGINATED_REPORT;
        public static readonly string INSUFFICIENT_ACCESS = Shared.INSUFFICIENT_ACCESS;
        public static readonly string COMPLETED = Shared.COMPLETED;
        public static readonly string FAILED = Shared.FAILED;
        public static readonly string DOWNLOADED = Shared.DOWNLOADED;
        public static readonly string STARTED = Shared.STARTED;
        public static readonly string DOWNLOAD_FAILED = Shared.DOWNLOAD_FAILED;
        public static readonly string EXPORT_STATUS = Shared.EXPORT_STATUS;
        public static readonly string EXPORT_VISUAL = Shared.EXPORT_VISUAL;
        public static readonly string EXPORT_PAGE = Shared.EXPORT_PAGE;
        public static readonly string POWER_BI_REPORT = Shared.POWER_BI_REPORT;
        public static readonly string USER_ASSIGNED_NO_TENANT = Shared.USER_ASSIGNED_NO_TENANT;
        public static readonly string INVALID_USER_OR_UNASSIGNED_USER = Shared.INVALID_USER_OR_UNASSIGNED_USER;
    }
}
