/*
 * Validates and relays report e-mail subscriptions. Create and update check the cron schedule and
 * the subscriber addresses before handing the request to IReportSubscriptionRepository, and
 * SendEmailTrigger loads one subscription and posts it as JSON to an HTTP endpoint named in
 * configuration. Create requires a schedule, a name and subscribers, while update checks only what
 * is supplied. Subscriber lists are rewritten on the request with spaces removed, so the
 * repository and the returned object see the cleaned addresses. Validation failures are thrown as
 * HttpRequestException with BadRequest.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Repository;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using NCrontab;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static System.Reflection.Metadata.BlobBuilder;

namespace TELTARO.BIHub.API.Service
{
    public class ReportSubscriptionService : IReportSubscriptionService
    {
        private IReportSubscriptionRepository _reportSubscriptionRepository;
        /// <summary>
        /// Read only by SendEmailTrigger, to build the trigger URL.
        /// </summary>
        private IConfiguration _configuration;

        public ReportSubscriptionService(IReportSubscriptionRepository reportSubscriptionRepository, IConfiguration configuration)
        {
            _reportSubscriptionRepository = reportSubscriptionRepository;
            _configuration = configuration;
        }

        public bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                // Normalize the domain
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                                      RegexOptions.None, TimeSpan.FromMilliseconds(200));

                // Examines the domain part of the email and normalizes it.
                string DomainMapper(Match match)
                {
                    // Use IdnMapping class to convert Unicode domain names.
                    var idn = new IdnMapping();

                    // Pull out and process domain name (throws ArgumentException on invalid)
                    var domainName = idn.GetAscii(match.Groups[2].Value);

                    return match.Groups[1].Value + domainName;
                }
            }
            catch (RegexMatchTimeoutException e)
            {
                return false;
            }
            catch (ArgumentException e)
            {
                return false;
            }

            try
            {
                return Regex.IsMatch(email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        public async Task<ReportSubscriptionGet> CreateReportSubscription(ReportSubscriptionPost reportSubscription, Guid createdByUserId, Guid reportId, string userName)
        {
            // CrontabSchedule.TryParse returns null rather than throwing for an expression it
            // cannot parse.
            if (CrontabSchedule.TryParse(reportSubscription.Schedule) is null)
            {
                throw new HttpRequestException(MessageConstants.INVALID_SCHEDULE, null, HttpStatusCode.BadRequest);
            }

            if (reportSubscription.SubscriptionName.IsNullOrEmpty())
            {
                throw new HttpRequestException(MessageConstants.INVALID_SUBSCRIPTION_NAME, null, HttpStatusCode.BadRequest);
            }

            if (reportSubscription.Subscribers.IsNullOrEmpty())
            {
                throw new HttpRequestException(MessageConstants.INVALID_SUBSCRIBERS_NAME, null, HttpStatusCode.BadRequest);
            }

            List<string> invalidEmail = new List<string>();

            reportSubscription.Subscribers = reportSubscription.Subscribers.ConvertAll(subscriber => subscriber.Replace(" ", ""));
            reportSubscription.Subscribers.ForEach(subscriber =>
            {
                if (!IsValidEmail(subscriber))
                {
                    invalidEmail.Add(subscriber);
                }
            });

            // All bad addresses are reported together: if x and y@z are invalid, the message
            // starts "x,y@z" followed by the INVALID_EMAIL text.
            if (invalidEmail.Count > 0)
            {
                throw new HttpRequestException((string.Join(',', invalidEmail)) + MessageConstants.INVALID_EMAIL, null, HttpStatusCode.BadRequest);
            }

            // The repository returns the new subscription ID as a string, and Guid.Parse throws
            // FormatException if it is not a GUID.
            string response = await _reportSubscriptionRepository.CreateReportSubscription(reportSubscription, createdByUserId, userName, reportId);
            // The response is built from the cleaned request and the arguments, not read back from
            // storage.
            var reportSubscriptionCreated = new ReportSubscriptionGet
            {
                ReportSubscriptionId = Guid.Parse(response),
                BookmarkState = reportSubscription.BookmarkState,
                Content = reportSubscription.Content,
                CreatedByUserEmail = userName,
                CreatedByUserId = createdByUserId,
                IsActive = reportSubscription.IsActive,
                ReportId = reportId,
                ReportPageName = reportSubscription.ReportPageName,
                Schedule = reportSubscription.Schedule,
                Subject = reportSubscription.Subject,
                Subscribers = reportSubscription.Subscribers,
                SubscriptionName = reportSubscription.SubscriptionName,
                StartDateTime = reportSubscription.StartDateTime,
                EndDateTime = reportSubscription.EndDateTime,
                TimeZone = reportSubscription.TimeZone    
            };

            return reportSubscriptionCreated;
        }

        public async Task<List<ReportSubscriptionGet>> GetReportSubscription(Guid createdByUserId, Guid reportId)
        {
            List<ReportSubscriptionGet> reportSubscriptions = await _reportSubscriptionRepository.GetReportSubscription( createdByUserId, reportId);
            return reportSubscriptions;
        }
        public async Task UpdateReportSubscription(ReportSubscriptionPost reportSubscription, Guid reportSubscriptionId, Guid createdByUserId, Guid reportId, string userName)
        {
            // The schedule is checked only when one is given. A null schedule, and likewise a null
            // subscriber list below, skips validation and is passed to the repository as null. The
            // subscription name is not checked on update.
            if (reportSubscription.Schedule != null && CrontabSchedule.TryParse(reportSubscription.Schedule) is null)
            {
                throw new HttpRequestException(MessageConstants.INVALID_SCHEDULE, null, HttpStatusCode.BadRequest);
            }
            List<string> invalidEmail = new List<string>();

            // The same space stripping as on create, applied only if a list was supplied.
            reportSubscription.Subscribers = reportSubscription.Subscribers?.ConvertAll(subscriber => subscriber.Replace(" ", ""));
            reportSubscription.Subscribers?.ForEach(subscriber =>
            {
                if (!IsValidEmail(subscriber))
                {
                    invalidEmail.Add(subscriber);
                }
            });


            if (invalidEmail.Count > 0)
            {
                throw new HttpRequestException(string.Join(',', invalidEmail) + MessageConstants.INVALID_EMAIL, null, HttpStatusCode.BadRequest);
            }

            await _reportSubscriptionRepository.UpdateReportSubscription(reportSubscription, reportSubscriptionId, createdByUserId, userName, reportId);
        }

        public async Task DeleteReportSubscription (Guid ReportSubscriptionId,Guid createdByUserId, Guid reportId)
        {
            await _reportSubscriptionRepository.DeleteReportSubscription(ReportSubscriptionId, createdByUserId, reportId);
        }

        public async Task SendEmailTrigger(Guid ReportSubscriptionId)
        {
            // This single-argument overload loads one subscription by its ID rather than listing
            // by user and report.
            var reportSubscriptionForEmailTrigger = await _reportSubscriptionRepository.GetReportSubscription( ReportSubscriptionId);

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // Each URL part takes two lookups: the value stored under
                // SEND_EMAIL_NOW_FUNCTION_URL or APP_KEY is itself a configuration key, and that
                // second key's value is used. The two results are joined with no separator.
                HttpResponseMessage sendEmailNowFunctionResponse = await client.PostAsJsonAsync(_configuration[_configuration["SEND_EMAIL_NOW_FUNCTION_URL"]]+_configuration[_configuration["APP_KEY"]], reportSubscriptionForEmailTrigger);

                if (sendEmailNowFunctionResponse.IsSuccessStatusCode)
                {
                    var responseContent = await sendEmailNowFunctionResponse.Content.ReadAsStringAsync();
                }
                else
                {
                    // A non-success reply becomes an HttpRequestException carrying the endpoint's
                    // own status code. On success the method ends with no return value.
                    throw new HttpRequestException(MessageConstants.TRIGGER_REPORT_SUBSCRIPTION_FUNCTION_FAILED_MESSAGE, null, sendEmailNowFunctionResponse.StatusCode);
                }
            }
        }
    }
}
