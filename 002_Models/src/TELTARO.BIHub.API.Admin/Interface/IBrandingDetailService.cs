/*
 * Declares the branding operations for callers. Unlike the repository, its delete returns no
 * result.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IBrandingDetailService
    {
        Task<BrandingModel> GetBrandingModel();
        Task<BrandingModel> AddBrandingDetail(PostBrandingModel brandingModel);
        Task<BrandingModel> UpdateBrandingDetail(PostBrandingModel brandingModel);
        Task DeleteBrandingDetail();
    }
}
