/*
 * Request body carrying an asset identifier and a dynamic dataset identifier.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class AssetUpdateRequestBody
    {
        public Guid DynamicDatasetId { get; set; }
        public Guid AssetId { get; set; }
    }
}
