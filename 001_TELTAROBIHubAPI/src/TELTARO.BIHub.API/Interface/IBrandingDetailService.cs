/*
 * Service contract returning the branding model, with no tenant or user parameter.
 */
namespace TELTARO.BIHub.API.Interface
{
    public interface IBrandingDetailService
    {
        Task<BrandingModel> GetBrandingModel();
    }
}
