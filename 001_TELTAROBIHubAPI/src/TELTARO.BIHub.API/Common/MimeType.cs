/*
 * Standard MIME type strings for PDF, PPTX, XLSX, CSV and PNG files, held as static readonly
 * fields so every caller shares one spelling of each.
 */
namespace TELTARO.BIHub.API.Common
{
    public static class MimeType
    {
        public static readonly string PDF = "application/pdf";
        public static readonly string PPTX = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
        public static readonly string XLSX = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public static readonly string CSV = "text/csv";
        public static readonly string PNG = "image/png";
    }
}
