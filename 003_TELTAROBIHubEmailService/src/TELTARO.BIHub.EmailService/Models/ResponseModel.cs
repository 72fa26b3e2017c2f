/*
 * Pairs a message text with an integer status code.
 */
namespace TELTARO.BIHub.EmailService.Models
{
    public class ResponseModel
    {
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
}
