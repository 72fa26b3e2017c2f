/*
 * Result returned when an export is polled. It is filled by a JSON round trip from the Power BI
 * status, so property names must match the SDK's.
 */
namespace TELTARO.BIHub.EmailService.Models
{
    public class ExportStatus
    {
        public string? Id { get; set; }
        public DateTime? CreatedDateTime { get; set; }
        public DateTime? LastActionDateTime { get; set; }
        public Guid? ReportId { get; set; }
        public string? ReportName { get; set; }
        /// <summary>
        /// Set explicitly from the export state's text, such as Succeeded.
        /// </summary>
        public string? Status { get; set; }
        public int? PercentComplete { get; set; }
        public string? ResourceLocation { get; set; }
        public string? ResourceFileExtension { get; set; }
        public DateTime? ExpirationTime { get; set; }
    }
}
