/*
 * Declares storage for the single branding record: read, upload, update, and delete reporting
 * success as a bool.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IBrandingDetailRepository
    {
        Task<BrandingModel> GetBrandingModel();
        Task<BrandingModel> UploadBrandingDetail(PostBrandingModel brandingModel);
        Task<BrandingModel> UpdateBrandingDetail(PostBrandingModel brandingModel);
        Task<bool> DeleteBrandingDetail();
    }
}
