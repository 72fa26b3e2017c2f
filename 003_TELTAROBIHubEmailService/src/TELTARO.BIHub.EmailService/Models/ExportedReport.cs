/*
 * Bundles an exported report's name, file extension and content stream.
 */
namespace TELTARO.BIHub.EmailService.Models
{
    public class ExportedReport
    {
        public string ReportName { get; set; }
        public string ResourceFileExtension { get; set; }
        public Stream ReportStream { get; set; }
    }
}
