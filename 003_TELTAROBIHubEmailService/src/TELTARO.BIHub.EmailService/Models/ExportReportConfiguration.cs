/*
 * Describes a report export request; ReportId, ExportType and IsPaginated carry Required
 * attributes for DataAnnotations validation, while filter, bookmark state, page and visual name
 * are optional nullable strings.
 */
using TELTARO.BIHub.EmailService.Constants;
using System.ComponentModel.DataAnnotations;

namespace TELTARO.BIHub.EmailService.Models
{
    public class ExportReportConfiguration
    {
        [Required]
        public Guid ReportId { get; set; }
        [Required]
        public string ExportType { get; set; }
        [Required]
        public bool IsPaginated { get; set; }
        public string? Filter { get; set; }
        public string? BookmarkState { get; set; }
        public string? PageName { get; set; }
        public string? VisualName { get; set; }
    }
}
