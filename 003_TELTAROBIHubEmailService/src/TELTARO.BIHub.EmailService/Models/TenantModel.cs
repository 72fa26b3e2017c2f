/*
 * Tenant row keyed by TenantId, linking its name to a service principal profile.
 */
using System.ComponentModel.DataAnnotations;

namespace TELTARO.BIHub.EmailService.Models
{
    public class TenantModel
    {
        [Key]
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid ServicePrincipalProfileId { get; set; }
    }
}
