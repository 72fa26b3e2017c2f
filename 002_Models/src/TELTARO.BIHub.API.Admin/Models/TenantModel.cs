/*
 * Tenant record with name, service principal profile and optional capacity; DefaultValue(null)
 * only documents null as the default theme.
 */
using System.ComponentModel;

namespace TELTARO.BIHub.API.Admin.Models
{
    public class TenantModel
    {
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid ServicePrincipalProfileId { get; set; }
        public Guid? CapacityId { get; set; }

        [DefaultValue(null)]
        public Guid? DefaultThemeId { get; set; }
    }
}
