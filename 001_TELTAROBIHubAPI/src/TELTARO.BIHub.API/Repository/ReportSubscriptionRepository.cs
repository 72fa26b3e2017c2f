/*
 * Reads and writes report subscriptions through one stored procedure, choosing the operation with
 * a statement-type parameter of select, insert, update or delete. Each method builds a
 * name-to-value parameter dictionary, hands it to the injected procedure executor, and maps the
 * returned DataTable rows or affected-row count back to models, or to an HttpRequestException
 * whose status code describes the failure. Dates travel as strings in the fixed pattern MM/dd/yyyy
 * hh:mm tt in both directions, and subscriber lists travel as one semicolon-joined string. The
 * write methods are scoped by creator, report and subscription id together.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.IdentityModel.Tokens;
using System.Data;
using System.Net;
using System.Net.Http;

namespace TELTARO.BIHub.API.Repository
{
    public class ReportSubscriptionRepository: IReportSubscriptionRepository
    {
        /// <summary>
        /// Sole path to the database for every method here, all aimed at the same procedure.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure;
        public ReportSubscriptionRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }

        /// <summary>
        /// Resolves the report a subscription belongs to, filtered by both subscription id and
        /// creator, and reads the reportId column of the first row returned.
        /// </summary>
        public async Task<Guid> GetReportId(Guid reportSubscriptionId, Guid CreatedByUserId)
        {
            Guid reportId;
            var parameters = new Dictionary<string, object>
            {
                {SQLConstants.REPORT_SUBSCRIPTION_ID,Convert.ToString(reportSubscriptionId)},
                {SQLConstants.CREATED_BY_USER_ID,Convert.ToString(CreatedByUserId).ToLower()},
                {SQLConstants.STATEMENT_TYPE,SQLConstants.SELECT }
            };

            DataTable subscription = await _executeProcedure
             .ExecuteReadProcedure(parameters, SQLConstants.REPORTSUBSCRIPTION_SP);
            if (subscription.Rows.Count > 0)
            {
                DataRow subscriptionRow = subscription.Rows[0];
                // A null reportId column becomes an empty string here, and Guid.Parse then throws
                // a FormatException instead of the Unauthorized error below.
                reportId = Guid.Parse(subscriptionRow["reportId"].ToString());
            }
            else
            {
                // No row covers two cases at once: the subscription does not exist, or it exists
                // but was created by a different user. Both surface as status Unauthorized.
                throw new HttpRequestException(MessageConstants.REPORTSUBSCRIPTIONID_NOT_EXIST_OR_NO_ACCESS, null, HttpStatusCode.Unauthorized);
            }
            return reportId;
        }
        /// <summary>
        /// Lists every subscription the given user created for the given report. It returns an
        /// empty list rather than throwing when nothing matches, unlike the single-subscription
        /// overload.
        /// </summary>
        public async Task<List<ReportSubscriptionGet>> GetReportSubscription(Guid CreatedByUserId, Guid reportId)
        {
            var parameters = new Dictionary<string, object>
            {
                {SQLConstants.CREATED_BY_USER_ID,Convert.ToString(CreatedByUserId).ToLower()},
                {SQLConstants.REPORT_ID,Convert.ToString(reportId).ToLower()},
                {SQLConstants.STATEMENT_TYPE,SQLConstants.SELECT }
            };

            DataTable subscription = await _executeProcedure
             .ExecuteReadProcedure(parameters, SQLConstants.REPORTSUBSCRIPTION_SP);
            List<ReportSubscriptionGet> subscriptionList = new List<ReportSubscriptionGet>();
            if (subscription.Rows.Count > 0)
            {               
                foreach (DataRow subscriptiondata in subscription.Rows)
                {
                    var reportSubscription = new ReportSubscriptionGet();
                    reportSubscription.ReportSubscriptionId = Guid.Parse(Convert.ToString(subscriptiondata["ReportSubscriptionId"]).ToLower());
                    reportSubscription.SubscriptionName = Convert.ToString(subscriptiondata["SubscriptionName"]);
                    reportSubscription.ReportId = Guid.Parse(Convert.ToString(subscriptiondata["ReportId"]));
                    reportSubscription.BookmarkState = Convert.ToString(subscriptiondata["BookmarkState"]);
                    reportSubscription.Schedule = Convert.ToString(subscriptiondata["Schedule"]);
                    // Reverses the semicolon join used on write: a stored value of two addresses
                    // joined by ';' yields a two-item list, and an empty column yields a list
                    // holding one empty string.
                    reportSubscription.Subscribers = Convert.ToString(subscriptiondata["Subscribers"]).Split(';').ToList();
                    reportSubscription.Subject = Convert.ToString(subscriptiondata["Subject"]);
                    reportSubscription.Content = Convert.ToString(subscriptiondata["Content"]);
                    reportSubscription.CreatedByUserEmail = Convert.ToString(subscriptiondata["CreatedByUserEmail"]);
                    reportSubscription.CreatedByUserId = Guid.Parse(Convert.ToString(subscriptiondata["CreatedByUserId"]));
                    // Convert.ToBoolean cannot convert DBNull, so a null IsActive column makes the
                    // whole call throw.
                    reportSubscription.IsActive = Convert.ToBoolean(subscriptiondata["IsActive"]);
                    reportSubscription.ReportPageName = Convert.ToString(subscriptiondata["ReportPageName"]);
                    // A blank value maps to default(DateTime). Otherwise the text must match the
                    // 12-hour pattern exactly, so 14:30 has to be stored as 02:30 PM. The null
                    // format provider means the current culture's AM and PM designators are the
                    // ones expected.
                    reportSubscription.StartDateTime = subscriptiondata["StartDateTime"].ToString().IsNullOrEmpty() ? default : DateTime.ParseExact(Convert.ToString(subscriptiondata["StartDateTime"]), "MM/dd/yyyy hh:mm tt", null);
                    reportSubscription.EndDateTime = subscriptiondata["EndDateTime"].ToString().IsNullOrEmpty() ? default : DateTime.ParseExact(Convert.ToString(subscriptiondata["EndDateTime"]), "MM/dd/yyyy hh:mm tt", null);
                    reportSubscription.TimeZone = Convert.ToString(subscriptiondata["TimeZone"]);
                    subscriptionList.Add(reportSubscription);
                }                
            }
            return subscriptionList;
        }

        /// <summary>
        /// Loads one subscription by id alone, with no creator filter, and throws NotFound when no
        /// row comes back.
        /// </summary>
        public async Task<ReportSubscriptionGet> GetReportSubscription(Guid reportSubscrptionId)
        {
            var parameters = new Dictionary<string, object>
            {
                {SQLConstants.REPORT_SUBSCRIPTION_ID,Convert.ToString(reportSubscrptionId).ToLower()},
                {SQLConstants.STATEMENT_TYPE,SQLConstants.SELECT }
            };
            DataTable subscription = await _executeProcedure
                .ExecuteReadProcedure(parameters, SQLConstants.REPORTSUBSCRIPTION_SP);
            if (subscription.Rows.Count > 0)
            {
                ReportSubscriptionGet reportSubscription = new ReportSubscriptionGet();
                // The same object is reused on each pass, so if several rows return, each
                // overwrites the last and the final row's values win.
                foreach (DataRow subscriptiondata in subscription.Rows)
                {
                    reportSubscription.ReportSubscriptionId = Guid.Parse(Convert.ToString(subscriptiondata["ReportSubscriptionId"]).ToLower());
                    reportSubscription.SubscriptionName = Convert.ToString(subscriptiondata["SubscriptionName"]);
                    reportSubscription.ReportId = Guid.Parse(Convert.ToString(subscriptiondata["ReportId"]));
                    reportSubscription.BookmarkState = Convert.ToString(subscriptiondata["BookmarkState"]);
                    reportSubscription.Schedule = Convert.ToString(subscriptiondata["Schedule"]);
                    reportSubscription.Subscribers = Convert.ToString(subscriptiondata["Subscribers"]).Split(';').ToList();
                    reportSubscription.Subject = Convert.ToString(subscriptiondata["Subject"]);
                    reportSubscription.Content = Convert.ToString(subscriptiondata["Content"]);
                    reportSubscription.CreatedByUserEmail = Convert.ToString(subscriptiondata["CreatedByUserEmail"]);
                    reportSubscription.CreatedByUserId = Guid.Parse(Convert.ToString(subscriptiondata["CreatedByUserId"]));
                    reportSubscription.IsActive = Convert.ToBoolean(subscriptiondata["IsActive"]);
                    reportSubscription.ReportPageName = Convert.ToString(subscriptiondata["ReportPageName"]);
                    reportSubscription.StartDateTime = subscriptiondata["StartDateTime"].ToString().IsNullOrEmpty() ? default : DateTime.ParseExact(Convert.ToString(subscriptiondata["StartDateTime"]), "MM/dd/yyyy hh:mm tt", null);
                    reportSubscription.EndDateTime = subscriptiondata["EndDateTime"].ToString().IsNullOrEmpty() ? default : DateTime.ParseExact(Convert.ToString(subscriptiondata["EndDateTime"]), "MM/dd/yyyy hh:mm tt", null);
                    reportSubscription.TimeZone = Convert.ToString(subscriptiondata["TimeZone"]);

                }
                return reportSubscription;
            }
            else
            {
                throw new HttpRequestException(MessageConstants.SUBSCRIPTION_MISSING, null, HttpStatusCode.NotFound);
            }
        }
        /// <summary>
        /// Inserts a subscription and returns the new id as the procedure's output string. Empty
        /// bookmark state and page name are sent as null, while the subject, content, schedule and
        /// time zone pass through unchanged.
        /// </summary>
        public async Task<string> CreateReportSubscription(ReportSubscriptionPost subscriptiondata,Guid CreatedByUserId,string createdByUserName,Guid reportId)
        {          
            var parameters = new Dictionary<string, object>
            {
                {SQLConstants.CREATED_BY_USER_ID,Convert.ToString(CreatedByUserId) },
                {SQLConstants.CREATED_BY_USER_NAME,createdByUserName },
                {SQLConstants.SUBSCRIPTION_NAME,Convert.ToString(subscriptiondata.SubscriptionName) },
                {SQLConstants.REPORT_ID,Convert.ToString(reportId) },
                {SQLConstants.BOOKMARK_STATE,Convert.ToString(subscriptiondata.BookmarkState.IsNullOrEmpty()?null:subscriptiondata.BookmarkState)},
                {SQLConstants.SUBJECT,subscriptiondata.Subject },
                {SQLConstants.CONTENT,subscriptiondata.Content},
                {SQLConstants.SUBSCRIBERS,string.Join(";",subscriptiondata.Subscribers)},
                {SQLConstants.SCHEDULE,subscriptiondata.Schedule },
                {SQLConstants.IS_ACTIVE,subscriptiondata.IsActive },
                {SQLConstants.REPORT_PAGE_NAME,(subscriptiondata.ReportPageName.IsNullOrEmpty()?null:subscriptiondata.ReportPageName)},
                {SQLConstants.REPORT_SUBSCRIPTION_START_DATE,subscriptiondata.StartDateTime.ToString("MM/dd/yyyy hh:mm tt") },
                {SQLConstants.REPORT_SUBSCRIPTION_END_DATE,subscriptiondata.EndDateTime.ToString("MM/dd/yyyy hh:mm tt") },
                {SQLConstants.TIME_ZONE,subscriptiondata.TimeZone},
                {SQLConstants.STATEMENT_TYPE,SQLConstants.INSERT },
            };
            string reportSubscriptionId = await _executeProcedure.ExecuteOutputWriteProcedure(parameters, SQLConstants.REPORTSUBSCRIPTION_SP);
            return reportSubscriptionId;
        }

        /// <summary>
        /// Updates one subscription. Every optional text field and an empty subscriber collection
        /// are turned into null, so blanks reach the procedure as nulls rather than empty strings.
        /// IsActive and both dates are always sent as given.
        /// </summary>
        public async Task UpdateReportSubscription(ReportSubscriptionPost reportSubscription,Guid reportSubscriptionId, Guid CreatedByUserId, string createdByUserName, Guid reportId)
        {          
            var parameters = new Dictionary<string, object>
            {
                {SQLConstants.CREATED_BY_USER_ID,Convert.ToString(CreatedByUserId)},
                {SQLConstants.CREATED_BY_USER_NAME,createdByUserName},
                {SQLConstants.REPORT_ID,Convert.ToString(reportId) },
                {SQLConstants.REPORT_SUBSCRIPTION_ID,Convert.ToString(reportSubscriptionId)},
                {SQLConstants.SUBSCRIPTION_NAME,(reportSubscription.SubscriptionName.IsNullOrEmpty()?null:reportSubscription.SubscriptionName)},
                {SQLConstants.BOOKMARK_STATE,(reportSubscription.BookmarkState.IsNullOrEmpty()?null:reportSubscription.BookmarkState) },
                {SQLConstants.SUBJECT,(reportSubscription.Subject.IsNullOrEmpty()?null:reportSubscription.Subject) },
                {SQLConstants.CONTENT,(reportSubscription.Content.IsNullOrEmpty()?null:reportSubscription.Content)},
                {SQLConstants.SUBSCRIBERS,(reportSubscription.Subscribers.IsNullOrEmpty()?null:string.Join(";",reportSubscription.Subscribers))},
                {SQLConstants.SCHEDULE,(reportSubscription.Schedule.IsNullOrEmpty()?null:reportSubscription.Schedule) },
                {SQLConstants.IS_ACTIVE,reportSubscription.IsActive },
                {SQLConstants.REPORT_PAGE_NAME,(reportSubscription.ReportPageName.IsNullOrEmpty()?null:reportSubscription.ReportPageName) },
                {SQLConstants.REPORT_SUBSCRIPTION_START_DATE,reportSubscription.StartDateTime.ToString("MM/dd/yyyy hh:mm tt") },
                {SQLConstants.REPORT_SUBSCRIPTION_END_DATE,reportSubscription.EndDateTime.ToString("MM/dd/yyyy hh:mm tt") },
                {SQLConstants.TIME_ZONE,(reportSubscription.TimeZone.IsNullOrEmpty()?null:reportSubscription.TimeZone) },
                {SQLConstants.STATEMENT_TYPE,SQLConstants.UPDATE },
            };
            // The procedure's return value is treated as an affected-row count.
            int isSubscriptionUpdate = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.REPORTSUBSCRIPTION_SP);
            // Zero or a negative count, such as no row matching the creator, report and id, is
            // reported as NotModified instead of succeeding silently.
            if (isSubscriptionUpdate <= 0)
            {
                throw new HttpRequestException(MessageConstants.DATA_NOT_UPDATED, null, HttpStatusCode.NotModified);
            }
        }

        /// <summary>
        /// Deletes only when the subscription id, its report and its creator all match the row. It
        /// applies the same rule that a non-positive count raises NotModified.
        /// </summary>
        public async Task DeleteReportSubscription(Guid reportSubscriptionId, Guid CreatedByUserId, Guid reportId)
        {
            var parameters = new Dictionary<string, object>
            {
                {SQLConstants.CREATED_BY_USER_ID,Convert.ToString(CreatedByUserId) },
                {SQLConstants.REPORT_ID,Convert.ToString(reportId) },
                {SQLConstants.REPORT_SUBSCRIPTION_ID,Convert.ToString(reportSubscriptionId) },
                {SQLConstants.STATEMENT_TYPE,SQLConstants.DELETE },
            };
            int isSubscriptionDeleted = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.REPORTSUBSCRIPTION_SP);
            if (isSubscriptionDeleted <= 0)
            {
                throw new HttpRequestException(MessageConstants.DATA_NOT_DELETED, null, HttpStatusCode.NotModified);
            }
        }
    }
}
