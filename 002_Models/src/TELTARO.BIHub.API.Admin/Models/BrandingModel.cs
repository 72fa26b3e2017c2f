namespace TELTARO.BIHub.API.Admin.Models
{
    /// <summary>
    /// Model for BrandingModel.
    /// </summary>
    public class BrandingModel
    {
        /// <summary>
        /// Gets or sets Brand Name.
        /// </summary>
        public string? BrandName { get; set; }

        /// <summary>
        /// Gets or sets Logo Url.
        /// </summary>
        public string? LogoUrl { get; set; }

        /// <summary>
        /// Gets or sets Image Extension.
        /// </summary>
        public string? ImageExtension { get; set; }
    }
}
