/*
 * Builds one mail message per recipient, all carrying the same PDF attachment, and passes them as
 * a queue to SendEmailRepository for sending.
 */
using TELTARO.BIHub.EmailService.Constants;
using TELTARO.BIHub.EmailService.Interface;
using TELTARO.BIHub.EmailService.Models;
using TELTARO.BIHub.EmailService.Repository;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TELTARO.BIHub.EmailService.Services
{
    public class SendEmailService : ISendEmailService
    {
        private ILogger _log;
        private IConfiguration _configuration;
        private Keyvault _keyvault;
        private ISendEmailRepository _sendEmailRepository;

        public SendEmailService(ILogger log, IConfiguration configuration, Keyvault keyvault)
        {
            _log = log;
            _configuration = configuration;
            _keyvault = keyvault;
            _sendEmailRepository = new SendEmailRepository(_log, _configuration, _keyvault);
        }

        public async Task SendEmail(SendEmailModel sendEmailData, MailBody mailBody)
        {

            string senderEmail = _keyvault.SenderEmail;
            // The file is named ReportName.pdf, or ReportName_PageName.pdf when a page name is
            // set.
            string exportFileName = string.IsNullOrEmpty(mailBody.PageName) ? mailBody.ReportName + ".pdf" : mailBody.ReportName + "_" + mailBody.PageName + ".pdf";

            // Rewinding makes the attachment read the export from its start, wherever the stream
            // was left after writing.
            mailBody.ExportStream.Position = 0;

            Queue<MessageModel> messages = new Queue<MessageModel>();

            // This single Attachment object is added to every message.
            Attachment attachment = new Attachment(mailBody.ExportStream, exportFileName, MimeType.PDF);

            sendEmailData.MailId.ForEach(receiverEmail =>
            {
                MessageModel message = new MessageModel();
                var mailMessage = new MailMessage();
                mailMessage.From = new MailAddress(senderEmail);
                // Each message has only one addressee. An empty or malformed recipient makes
                // MailAddress throw, and since sending happens only after the loop, no message is
                // sent in that case.
                mailMessage.To.Add(new MailAddress(receiverEmail));
                mailMessage.Subject = sendEmailData.Subject;
                mailMessage.Body = sendEmailData.Body;
                mailMessage.Attachments.Add(attachment);
                message.MailMessage = mailMessage;
                // Receives the creator's user ID as a string.
                message.CreateByUserEmailId = sendEmailData.createdByUserId.ToString();
                messages.Enqueue(message);
            });
            await _sendEmailRepository.SendEmail(messages);
        }
    }
}
