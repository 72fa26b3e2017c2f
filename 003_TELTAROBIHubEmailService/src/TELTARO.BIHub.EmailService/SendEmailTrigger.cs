/*
 * Exposes an HTTP-triggered function that sends one report subscription's email at once. The
 * request body is read as a ReportSubscription JSON object, the report is exported through
 * CreateReportSubscriptionMailBodyService, and the result goes out through SendEmailService.
 * Unlike the timer function, it does not check the schedule, the active flag or the date window.
 */
using TELTARO.BIHub.EmailService.Interface;
using TELTARO.BIHub.EmailService.Models;
using TELTARO.BIHub.EmailService.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Azure.WebJobs;
using Microsoft.Azure.WebJobs.Extensions.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELTARO.BIHub.EmailService
{
  public class SendEmailTrigger
  {
    private Keyvault _keyvault;
    private IConfiguration _configuration;
    private ISendEmailService _sendEmailService;
    public ILogger _logger;
    /// <summary>
    /// Configuration is built the same way as in the timer function: host.json plus environment
    /// variables, with any matching non-empty variable overriding its key.
    /// </summary>
    public SendEmailTrigger()
    {
      var builder = new ConfigurationBuilder()
      .SetBasePath(Environment.GetEnvironmentVariable("AzureWebJobsScriptRoot") ?? AppContext.BaseDirectory)
      .AddJsonFile("host.json", optional: false, reloadOnChange: true)
      .AddEnvironmentVariables();

      _configuration = builder.Build();

      foreach (var entry in _configuration.AsEnumerable())
      {
        var envVariable = Environment.GetEnvironmentVariable(entry.Key);
        if (!string.IsNullOrEmpty(envVariable))
        {
          _configuration[entry.Key] = envVariable;
        }
      }
      _keyvault = new Keyvault(_configuration);
    }

    [FunctionName("SendEmailTrigger")]
    public async Task<IActionResult> Run([HttpTrigger(AuthorizationLevel.Function, "get", "post", Route = null)] HttpRequest req, ILogger log)
    {
      _logger = log;
      // A new send service is made per request around that request's logger.
      _sendEmailService = new SendEmailService(_logger, _configuration, _keyvault);

      log.LogInformation("C# HTTP trigger function processed a request.");
      // Secrets must be fetched before the mail body is built, since the export and the sending
      // depend on values that FetchCredentials loads.
      await _keyvault.FetchCredentials();

      string requestBody = await new StreamReader(req.Body).ReadToEndAsync();
      ReportSubscription reportSubscription = JsonConvert.DeserializeObject<ReportSubscription>(requestBody);
      // An empty body deserializes to null and gets a 400 response carrying false.
      if (reportSubscription == null)
      {
        return new BadRequestObjectResult(false);
      }

      SendEmailModel sendEmailData = new SendEmailModel { Subject = reportSubscription.Subject, Body = reportSubscription.Content, createdByUserId = reportSubscription.CreatedByUserId, MailId = reportSubscription.Subscribers };

      try
      {
        var mailBodyService = new CreateReportSubscriptionMailBodyService(log, _configuration, _keyvault);
        var mailBody = await mailBodyService.GetMailBody(reportSubscription.CreatedByUserId, reportSubscription.CreatedByUserEmail, reportSubscription);
        await _sendEmailService.SendEmail(sendEmailData, mailBody);
      }
      catch (HttpRequestException ex)
      {
        // Only HTTP failures become a 500 response carrying false; other exceptions, such as a
        // failed export, propagate out of the function.
        log.LogError(ex.Message);
        return new ObjectResult(false) { StatusCode = StatusCodes.Status500InternalServerError };
      }
      return new OkObjectResult(true);
    }
  }
}
