/*
 * Runs a timer-triggered Azure Function every 15 minutes that emails scheduled report exports. Run
 * stores the invocation logger, creates the send service and loads secrets from Key Vault.
 * GetSubscriptionDataFromDB then reads all subscriptions through a stored procedure and keeps
 * those that are active, inside their start and end window, and whose cron schedule fell due in
 * the last 15 minutes at their own UTC offset. It sends each kept subscription on its own task.
 * The logger, Key Vault holder and send service are instance fields shared by these calls, so Run
 * must set them before the rest executes.
 */
using Microsoft.Azure.KeyVault;
using System;
using System.Collections.Generic;
using System.Linq;
using TELTARO.BIHub.EmailService.Models;
using Microsoft.Azure.Services.AppAuthentication;
using Microsoft.Azure.WebJobs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using TELTARO.BIHub.EmailService.Interface;
using TELTARO.BIHub.EmailService.Services;
using NCrontab;
using TELTARO.BIHub.EmailService.Constants;

namespace TELTARO.BIHub.EmailService
{
    public class EmailService
    {
        //Configurations - add relevant parameters for each class
        private ILogger _logger;
        private IConfiguration _configuration;
        private ISendEmailService _sendEmailService;

        //Custom classes
        private Keyvault _keyvault;

        /// <summary>
        /// Builds configuration from host.json plus environment variables; no secrets are read
        /// here, only later when Run calls FetchCredentials.
        /// </summary>
        public EmailService()
        {
            var builder = new ConfigurationBuilder()
            .SetBasePath(Environment.GetEnvironmentVariable("AzureWebJobsScriptRoot") ?? AppContext.BaseDirectory)
            .AddJsonFile("host.json", optional: false, reloadOnChange: true)
            .AddEnvironmentVariables();

            _configuration = builder.Build();

            // Every configuration key that has a non-empty environment variable of the same name
            // takes that variable's value.
            foreach(var entry in _configuration.AsEnumerable())
            {
                var envVariable = Environment.GetEnvironmentVariable(entry.Key);
                if (!string.IsNullOrEmpty(envVariable))
                {
                    _configuration[entry.Key] = envVariable;
                }
            }
            _keyvault = new Keyvault(_configuration);
        }
        /// <summary>
        /// Calls the subscription stored procedure with the select statement type and maps each
        /// returned row to a ReportSubscription; an empty result gives an empty list. It logs
        /// through _logger, so Run must have set that field first.
        /// </summary>
        public async Task<List<ReportSubscription>> GetAllReportsSubscription()
        {
            ExecuteProcedure execute = new ExecuteProcedure(_keyvault);
            var parameters = new Dictionary<string, object> { { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT } };
            var result = await execute.ExecuteReadProcedure(parameters, SQLConstants.REPORTSUBSCRIPTION_SP);
            List<ReportSubscription> reportSubscriptions = new List<ReportSubscription>();

            if (result.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in result.Rows)
                {
                    ReportSubscription reportSubscription = new ReportSubscription();
                    // Guid.Parse throws on a malformed or empty ID, which fails the whole read
                    // rather than skipping the row.
                    reportSubscription.ReportSubscriptionId = Guid.Parse(Convert.ToString(row["ReportSubscriptionId"]).ToLower());
                    reportSubscription.SubscriptionName = Convert.ToString(row["SubscriptionName"]);
                    reportSubscription.ReportId = Guid.Parse(Convert.ToString(row["ReportId"]));
                    reportSubscription.BookmarkState = Convert.ToString(row["BookmarkState"]);
                    reportSubscription.Schedule = Convert.ToString(row["Schedule"]);
                    // Recipients are stored as one semicolon-separated string; an empty value
                    // yields a list holding one empty string.
                    reportSubscription.Subscribers = (Convert.ToString(row["Subscribers"]).Split(';')).ToList();
                    reportSubscription.Subject = Convert.ToString(row["Subject"]);
                    reportSubscription.Content = Convert.ToString(row["Content"]);
                    reportSubscription.CreatedByUserId = Guid.Parse(Convert.ToString(row["CreatedByUserId"]));
                    reportSubscription.CreatedByUserEmail = Convert.ToString(row["CreatedByUserEmail"]);
                    reportSubscription.IsActive = Convert.ToBoolean(row["IsActive"]);
                    reportSubscription.ReportPageName = Convert.ToString(row["ReportPageName"]);
                    // A null or empty column becomes DateTime.MinValue, since DBNull converts to
                    // an empty string. Otherwise the text must have a two-digit month and day, a
                    // four-digit year and a 12-hour time with an AM/PM marker, or ParseExact
                    // throws.
                    reportSubscription.StartDateTime = string.IsNullOrEmpty(Convert.ToString(row["StartDateTime"])) ? default : DateTime.ParseExact(Convert.ToString(row["StartDateTime"]), "MM/dd/yyyy hh:mm tt", null);
                    reportSubscription.EndDateTime = string.IsNullOrEmpty(Convert.ToString(row["EndDateTime"])) ? default : DateTime.ParseExact(Convert.ToString(row["EndDateTime"]), "MM/dd/yyyy hh:mm tt", null);
                    reportSubscription.TimeZone = Convert.ToString(row["TimeZone"]);
                    reportSubscriptions.Add(reportSubscription);
                }
            }
            _logger.LogInformation(reportSubscriptions.Count.ToString() + MessageConstants.SUBSCRIPTIONS_FROM_DB + $"\t[{DateTime.UtcNow}]");
            return reportSubscriptions;
        }
        /// <summary>
        /// Returns, in UTC, the first cron occurrence after the moment 15 minutes ago. For a zone
        /// label starting "(UTC+05:30)", the six characters from index 4 give "+05:30", so 5 hours
        /// and 30 minutes; the cron is evaluated on local wall time and the offset is then
        /// subtracted. Example: UTC now 03:32 is local 09:02, the base is 08:47, schedule "0 9 * *
        /// *" gives local 09:00, which is returned as 03:30 UTC. Labels without that prefix are
        /// evaluated in UTC.
        /// </summary>
        private DateTime ConvertCronToDateTime(string cronExpression, string timeZone)
        {
            CrontabSchedule schedule = CrontabSchedule.Parse(cronExpression);
            DateTime lastLocalExecutionDateTime;
            if (timeZone != null && (timeZone.StartsWith("(UTC+") || timeZone.StartsWith("(UTC-")))
            {
                var offsetParts = timeZone.Substring(4, 6).Split(':');
                int hours = int.Parse(offsetParts[0]);
                // The minute part takes the sign of the hour part, so "-03:30" gives -3 hours and
                // -30 minutes.
                int minutes = offsetParts[0].StartsWith("-") ? -int.Parse(offsetParts[1]) : int.Parse(offsetParts[1]);
                TimeSpan offset = new TimeSpan(hours, minutes, 0);
                var utcTime = DateTime.UtcNow.Add(offset);
                //Get next schedule
                lastLocalExecutionDateTime = schedule.GetNextOccurrence(utcTime.AddMinutes(-15));
                return lastLocalExecutionDateTime.Subtract(offset);
            }
            return schedule.GetNextOccurrence(DateTime.UtcNow.AddMinutes(-15));
        }

        /// <summary>
        /// Queues due subscriptions ordered by their due time, then starts one send task per
        /// subscription and waits for all of them.
        /// </summary>
        public async Task GetSubscriptionDataFromDB(ILogger log, IConfiguration configuration)
        {
            PriorityQueue<Tuple<ReportSubscription, DateTime>, DateTime> mailQueue = new PriorityQueue<Tuple<ReportSubscription, DateTime>, DateTime>();
            var subscriptions = await GetAllReportsSubscription();
            foreach (var reportSub in subscriptions)
            {
                var lastLocalExecutionDateTime = ConvertCronToDateTime(reportSub.Schedule, reportSub.TimeZone);

                //Check if the subscription was due within the last 15 minutes.
                if ((lastLocalExecutionDateTime - DateTime.UtcNow.AddMinutes(-15)).TotalMinutes <= 15)
                {
                    // A subscription must also be active and inside its start and end dates; an
                    // empty EndDateTime was mapped to DateTime.MinValue and so fails this check.
                    if ((lastLocalExecutionDateTime - DateTime.UtcNow.AddMinutes(-15)).TotalMinutes >= 0 && reportSub.IsActive && reportSub.StartDateTime <= DateTime.UtcNow && reportSub.EndDateTime >= DateTime.UtcNow)
                    {
                        mailQueue.Enqueue(Tuple.Create(reportSub, lastLocalExecutionDateTime), lastLocalExecutionDateTime);
                    }
                }
            }
            List<Task> tasks = new List<Task>();
            _logger.LogInformation(MessageConstants.SUBSCRIPTIONS_TO_BE_SENT + mailQueue.Count.ToString()+ $"\t[{DateTime.UtcNow}]");
            // Dequeuing goes earliest due first, but each send runs on its own task, so this order
            // only sets when the sends start, not when they finish.
            while (mailQueue.Count > 0)
            {
                ReportSubscription reportSubscription = mailQueue.Peek().Item1;
                mailQueue.Dequeue();
                tasks.Add(Task.Run(async () =>
                {
                    SendEmailModel sendEmailData = new SendEmailModel();
                    sendEmailData.Subject = reportSubscription.Subject;
                    sendEmailData.Body = reportSubscription.Content;
                    sendEmailData.createdByUserId = reportSubscription.CreatedByUserId;
                    sendEmailData.MailId = reportSubscription.Subscribers;
                    try
                    {
                        var mailBodyService = new CreateReportSubscriptionMailBodyService(log, configuration, _keyvault);
                        var mailBody = await mailBodyService.GetMailBody(reportSubscription.CreatedByUserId, reportSubscription.CreatedByUserEmail, reportSubscription);
                        await _sendEmailService.SendEmail(sendEmailData, mailBody);
                    }
                    catch (HttpRequestException ex)
                    {
                        // HTTP failures are logged and rethrown so Task.WhenAll below sees them;
                        // any other exception reaches it without being logged here.
                        _logger.LogError(ex.Message);
                        throw;
                    }
                }));
            }
            //Wait for all async tasks to be done
            try
            {
                // WhenAll waits for every task and then rethrows the first failure; that failure
                // is logged and rethrown so the function invocation is marked failed.
                await Task.WhenAll(tasks);
                _logger.Log(LogLevel.Information, MessageConstants.ALL_MAIL_SEND_SUCCESS);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, MessageConstants.MAIL_SEND_FAILED);
                throw;
            }
        }

        /// <summary>
        /// The six-field timer fires at second 0 of every fifteenth minute, which matches the
        /// 15-minute due window checked above.
        /// </summary>
        [FunctionName("GetSubscriptionDetails")]
        public async Task Run([TimerTrigger("0 */15 * * * *", RunOnStartup = false)] TimerInfo myTimer, ILogger log)
        {
            log.LogInformation($"GetSubscriptionDetails FunctionApp triggered at: {DateTime.Now}");
            // These three steps must come before the database read: the read logs through _logger,
            // and the connection string and mail sending need the secrets that FetchCredentials
            // loads.
            _logger = log;
            _sendEmailService = new SendEmailService(_logger, _configuration, _keyvault);
            await _keyvault.FetchCredentials();
            await GetSubscriptionDataFromDB(log, _configuration);
        }
    }
}
