/*
 * Links a report to a dataset; the get form also carries the tenant identifier.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class BindingModelPost
    {
        public Guid ReportId { get; set; }
        public Guid DatasetId { get; set; }
    }

    public class BindingModelGet
    {
        public Guid TenantId { get; set; }
        public Guid ReportId { get; set; }
        public Guid DatasetId { get; set; }
    }

}
