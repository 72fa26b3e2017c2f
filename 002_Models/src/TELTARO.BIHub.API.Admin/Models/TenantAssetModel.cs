/*
 * Lists a tenant's reports, dashboards and datasets as untyped objects, so each list can hold any
 * shape.
 */
using System.Runtime.CompilerServices;

namespace TELTARO.BIHub.API.Admin.Models
{
    public class TenantAssetModel
    {
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public List<object> Reports { get; set; }
        public List<object> Dashboards { get; set; }
        public List<object> Datasets { get; set; }
    }
}
