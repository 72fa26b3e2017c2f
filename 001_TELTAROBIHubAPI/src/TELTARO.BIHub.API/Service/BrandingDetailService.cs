/*
 * Fetches the branding settings through IBrandingDetailRepository and turns a missing (null)
 * result into an exception instead of returning null.
 */
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Repository;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Service
{
    public class BrandingDetailService : IBrandingDetailService
    {
        private readonly IBrandingDetailRepository _brandingRepository;

        public BrandingDetailService(IBrandingDetailRepository ibrandingRepository)
        {
            _brandingRepository = ibrandingRepository;
        }

        public async Task<BrandingModel> GetBrandingModel()
        {
            var brandingModel = await _brandingRepository.GetBrandingModel();

            if (brandingModel == null)
            {
                // The message and inner exception are null, so the NoContent (204) status code
                // alone tells whoever handles this exception what happened.
                throw new HttpRequestException(null, null, System.Net.HttpStatusCode.NoContent);
            }

            return brandingModel;
        }
    }
}
