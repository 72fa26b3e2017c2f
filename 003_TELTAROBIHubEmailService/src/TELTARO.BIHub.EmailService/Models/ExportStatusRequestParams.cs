/*
 * Names one export job: the report and the ID returned when the export started.
 */
namespace TELTARO.BIHub.EmailService.Models
{
    public class ExportStatusRequestParams
    {
        [System.ComponentModel.DataAnnotations.Required]
        public Guid ReportId { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string ExportId { get; set; }
    }
}
