/*
 * Plain data record of one report export: which report and workspace it came from, optional page
 * or visual, the export type and status, and optional bookmark and blob location.
 */
namespace TELTARO.BIHub.EmailService.Models
{
    public class ExportHistory
    {
        public string ExportId { get; set; }
        public Guid ReportId {  get; set; }
        public Guid WorkspaceId { get; set; }
        public string ReportName { get; set; }
        public string? AssetType { get; set; }
        public string? PageName { get; set; }
        public string? VisualName { get; set; }
        public string ExportType { get; set; }
        public string ExportStatus { get; set; }
        public string? BookmarkState { get; set; }
        public string? BlobUrl { get; set; }

    }
}
