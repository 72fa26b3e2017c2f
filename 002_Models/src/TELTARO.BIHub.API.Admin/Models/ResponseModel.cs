using System.ComponentModel;

namespace TELTARO.BIHub.API.Admin.Models
{
    /// <summary>
    /// Represents a response model containing a message and a status code.
    /// </summary>
    public class ResponseModel
    {
        /// <summary>
        /// Gets or sets the response message.
        /// </summary>
        [DefaultValue("Success Message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the status code of the response.
        /// </summary>
        [DefaultValue(200)]
        public int StatusCode { get; set; }
    }
}
