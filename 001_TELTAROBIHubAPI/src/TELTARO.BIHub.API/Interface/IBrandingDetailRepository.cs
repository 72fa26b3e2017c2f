/*
 * Data-access contract for the branding model, taking no tenant or user argument.
 */
namespace TELTARO.BIHub.API.Interface
{
    public interface IBrandingDetailRepository
    {
        Task<BrandingModel> GetBrandingModel();
    }
}
