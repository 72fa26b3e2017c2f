/*
 * Passes branding requests straight to the branding repository and returns its BrandingModel
 * unchanged. The only logic of its own is in delete: a false result from the repository becomes an
 * HTTP 404 exception carrying the image-does-not-exist message.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Service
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
            return await _brandingRepository.GetBrandingModel();
        }

        public async Task<BrandingModel> AddBrandingDetail(PostBrandingModel brandingModel)
        {
            // Adding is done by the repository's upload call, so add and update both send the same
            // PostBrandingModel shape.
            return await _brandingRepository.UploadBrandingDetail(brandingModel);
        }

        public async Task<BrandingModel> UpdateBrandingDetail(PostBrandingModel brandingModel)
        {
            return await _brandingRepository.UpdateBrandingDetail(brandingModel);
        }

        public async Task DeleteBrandingDetail()
        {
            // The repository reports whether anything was removed. False means there was no
            // branding image, and the caller gets NotFound rather than a silent success.
            if (!await _brandingRepository.DeleteBrandingDetail())
            {
                throw new HttpRequestException(MessageConstants.IMAGE_DOESNT_EXISTS, null, HttpStatusCode.NotFound);
            }
        }
    }
}
