/*
 * Pairs an asset identifier with a role identifier.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class AssetView
    {
        public Guid AssetId { get; set; }
        public Guid RoleId { get; set; }
    }
}
