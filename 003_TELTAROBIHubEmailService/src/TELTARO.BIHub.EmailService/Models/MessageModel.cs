/*
 * Data types for composing outgoing mail: MessageModel wraps a System.Net.Mail message with the
 * creator's email and an integer send status, and MailBody holds a report name, optional page and
 * export stream.
 */
using System.Net.Mail;

namespace TELTARO.BIHub.EmailService.Models
{
    public class MessageModel
    {
        public MailMessage MailMessage { get; set; }
        public string? CreateByUserEmailId { get; set; }
        public int SendStatus { get; set; }
    }
    public class MailBody
    {
        public string ReportName { get; set; }
        public string? PageName { get; set; }
        public MemoryStream ExportStream { get; set; }
    }
    /// <summary>
    /// Standard MIME type strings for PDF, PowerPoint, Excel, CSV and PNG content.
    /// </summary>
    public static class MimeType
    {
        public static readonly string PDF = "application/pdf";
        public static readonly string PPTX = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
        public static readonly string XLSX = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public static readonly string CSV = "text/csv";
        public static readonly string PNG = "image/png";
    }
}
