namespace TELTARO.BIHub.API.Admin.Models
{
    /// <summary>
    /// Model for PostBrandingModel .
    /// </summary>
    public class PostBrandingModel
    {
        /// <summary>
        /// Gets or sets Brand Name.
        /// </summary>
        public string? BrandName { get; set; }

        /// <summary>
        /// Gets or sets Base64String.
        /// </summary>
        public string? Base64String { get; set; }

        /// <summary>
        /// Gets or sets Image Extension.
        /// </summary>
        public string? ImageExtension { get; set; }
    }
}
