/*
 * Pairs an asset identifier with a dynamic dataset identifier for responses.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class AssetResponseModel
    {
        public Guid DynamicDatasetId { get; set; }
        public Guid AssetId { get; set; }
    }
}
