/*
 * Email send request whose JSON names, set through Newtonsoft attributes, are subject, content and
 * subscribers; createdByUserId has no attribute, so its own member name is used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TELTARO.BIHub.EmailService.Models
{
    public class SendEmailModel
    {
        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }
        [JsonProperty(PropertyName = "content")]
        public string Body { get; set; }
        [JsonProperty(PropertyName = "subscribers")]
        public List<string> MailId { get; set; }

        public Guid createdByUserId { get; set; }
    }
}
