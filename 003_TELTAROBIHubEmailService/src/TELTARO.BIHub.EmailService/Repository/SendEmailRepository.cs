/*
 * Sends a queue of mail messages through one SMTP connection set up from configuration and
 * key-vault credentials. Failed messages go back to the end of the queue for more attempts. Only
 * after the whole queue has drained is the last permanent failure rethrown, so a single bad
 * message does not block the others.
 */
using TELTARO.BIHub.EmailService.Constants;
using TELTARO.BIHub.EmailService.Interface;
using TELTARO.BIHub.EmailService.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;

namespace TELTARO.BIHub.EmailService.Repository
{
    public class SendEmailRepository : ISendEmailRepository
    {
        private ILogger _log;
        string emailSMTPHost;
        string emailPort;
        Keyvault _keyvault;

        #region CONSTRUCTOR
        public SendEmailRepository(ILogger log,IConfiguration configuration,Keyvault keyvault){
            _log = log;
            emailSMTPHost = configuration["EmailHost:EmailSMTPHost"];
            emailPort = configuration["EmailHost:EmailPort"];
            _keyvault = keyvault;
        }
        #endregion

        #region METHODS 
        /// <summary>
        /// Drains the queue it is given, so the queue is empty when the method returns or throws.
        /// </summary>
        public async Task SendEmail(Queue<Models.MessageModel> messages)
        {
            
            using SmtpClient smtpClient = new SmtpClient(emailSMTPHost, Convert.ToInt32(emailPort));
            
            // Credentials come from the key vault, not from the process account, and the
            // connection uses SSL.
            smtpClient.UseDefaultCredentials = false;
            smtpClient.EnableSsl = true;
            smtpClient.Credentials = new NetworkCredential(_keyvault.SenderEmail, _keyvault.SenderPassword);
            Exception failure = null;


            while (messages.Count > 0)
            {
                try
                {
                    await smtpClient.SendMailAsync(messages.Peek().MailMessage);
                    _log.LogInformation(MessageConstants.MAIL_SENT + messages.Peek().MailMessage.To + " with subject: " + messages.Peek().MailMessage.Subject + $"\t[{DateTime.UtcNow}]");
                }
                catch (Exception e)
                {
                    // A failed message is retried while SendStatus is below 2. Starting at 0,
                    // failures at 0 and 1 requeue it, and a third failure records it, giving three
                    // attempts in all.
                    if (messages.Peek().SendStatus < 2)
                    {
                        messages.Peek().SendStatus += 1;
                        // Puts the same object at the back of the queue. The Dequeue below then
                        // removes only the front copy.
                        messages.Enqueue(messages.Peek());
                    }
                    else
                    {
                        _log.LogError(MessageConstants.MAIL_SEND_FAILED, messages.Peek().MailMessage.To, messages.Peek().MailMessage, e);
                        failure = e;
                    }
                }

                // Runs after every attempt, whether it succeeded or failed, so the loop always
                // makes progress.
                messages.Dequeue();
            }
            // Only the last permanent failure is reported, as an HttpRequestException that wraps
            // it.
            if (failure != null)
            {
                throw new HttpRequestException(failure.Message, failure);
            }
        }
        #endregion
    }
}
