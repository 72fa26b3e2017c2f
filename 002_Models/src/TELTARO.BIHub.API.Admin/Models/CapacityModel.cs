/*
 * Describes a capacity: the general model has all-nullable fields including identifier and region,
 * while the resource group form has only name, state and sku.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class CapacityModel
    {
        public Guid? CapacityId { get; set; }

        public string? CapacityName { get; set; }

        public string? Sku { get; set; }

        public string? CapacityState { get; set; }

        public string? Region { get; set; }
    }

    public class ResourceGroupCapacityModel
    {
        public string CapacityName { get; set; }

        public string? CapacityState { get; set; }

        public string sku { get; set; }
    }
}
