/*
 * Keeps a single branding record (brand name, logo URL, image extension) consistent between a
 * stored procedure and blob storage. GetBrandingModel reads the record, and every other method
 * calls it first to decide whether it may go on: upload needs no record, update needs one, and
 * delete returns false without one. Logo images arrive as base64 text and are decoded. They are
 * uploaded under a timestamped blob name obtained through the token manager, and the resulting
 * blob URI is written back through the same procedure. Blob names are later recovered from the
 * stored URL by cutting it after the container name, and failures surface as HttpRequestException
 * carrying an HTTP status code.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.IdentityModel.Tokens;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text.RegularExpressions;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class BrandingDetailRepository : IBrandingDetailRepository
    {
        /// <summary>
        /// Runs the branding stored procedure for both reads and writes; all database access in
        /// this class goes through it.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure;
        /// <summary>
        /// Supplies blob clients by name, and the container name used to cut blob names out of
        /// stored logo URLs.
        /// </summary>
        private readonly ITokenManager _tokenManager;

        /// <summary>
        /// Constructor Dependency Injection for Branding repository
        /// </summary>
        /// <param name="iexecuteProcedure"></param>
        /// <param name="tokenManager"></param>
        public BrandingDetailRepository(IExecuteProcedure iexecuteProcedure, ITokenManager tokenManager)
        {
            _executeProcedure = iexecuteProcedure;
            _tokenManager = tokenManager;
        }

        /// <summary>
        /// Get Branding Detail fp information
        /// </summary>
        /// <returns></returns>
        public async Task<BrandingModel> GetBrandingModel()
        {
            // Only the statement type is sent, so the procedure decides which rows come back.
            var sqlParameter = new Dictionary<string, Object>
                                {
                                    {"@StatementType", SQLConstants.SELECT}
                                };
            var result = await _executeProcedure.ExecuteReadProcedure(sqlParameter, SQLConstants.BRANDING_SP);
            // Only the first row is used; the loop returns on its first pass, so any further rows
            // are ignored.
            foreach (var item in result.Rows.Cast<System.Data.DataRow>())
            {
                var brandingDetail = new BrandingModel()
                {
                    BrandName = Convert.ToString(item["BrandName"]),
                    LogoUrl = Convert.ToString(item["LogoUrl"]).IsNullOrEmpty() ? null : Convert.ToString(item["LogoUrl"]),
                    ImageExtension = Convert.ToString(item["ImageExtension"])
                };
                return brandingDetail;
            }
            // Reached only when the result has no rows; callers treat null as no branding
            // configured.
            return null!;
        }

        /// <summary>
        /// Store the branding data
        /// </summary>
        /// <param name="newBrandingModel"></param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException"></exception>
        [ExcludeFromCodeCoverage]
        public async Task<BrandingModel> UploadBrandingDetail(PostBrandingModel newBrandingModel)
        {
            // Only one branding record may exist, so an existing one makes the upload a 409
            // Conflict; changes go through UpdateBrandingDetail instead.
            var existingBrandingModel = await GetBrandingModel();
            if (existingBrandingModel is not null)
            {
                throw new HttpRequestException(MessageConstants.IMAGE_ALREADY_EXISTS, null, HttpStatusCode.Conflict);
            }

            string imageUrl;
            try
            {
                // The extension is checked as sent, before it is lowercased for the blob name and
                // content type.
                if (!MessageConstants.IMAGE_FORMATS_LIST.Contains(newBrandingModel.ImageExtension))
                {
                    throw new HttpRequestException(MessageConstants.INVALID_IMAGE_EXTENTION, null, HttpStatusCode.BadRequest);
                }

                // Stamps the name with the UTC time to the second (day, month, year, hour, minute,
                // second digits), so repeated uploads for the same brand get different blob names.
                var format = DateTime.UtcNow.ToString("ddMMyyyyHHmmss");
                // For example, brand Acme with extension PNG gives Acme-<stamp>.png.
                var blobName = $"{newBrandingModel.BrandName}-{format}.{newBrandingModel.ImageExtension.ToLower()}";
                BlobClient newBlobClient = _tokenManager.GetBlobClient(blobName);
                // Text matching the IMAGE_FORMATS pattern is removed before decoding; anything
                // left that is not valid base64 makes FromBase64String throw FormatException,
                // which the catch below turns into a 500.
                var base64Data = Regex.Replace(newBrandingModel.Base64String, MessageConstants.IMAGE_FORMATS, string.Empty);
                var binData = Convert.FromBase64String(base64Data);
                var options = new BlobUploadOptions
                {
                    HttpHeaders = new BlobHttpHeaders { ContentType = "image/" + newBrandingModel.ImageExtension.ToLower() }
                };
                using var stream = new MemoryStream(binData);
                stream.Seek(0, SeekOrigin.Begin);
                await newBlobClient.UploadAsync(stream, options);
                // The blob's URI becomes the logo URL stored in the database.
                imageUrl = Convert.ToString(newBlobClient.Uri)!;
            }
            catch (Exception ex) when (ex is not HttpRequestException)
            {
                // The filter lets the BadRequest from the extension check pass unchanged, while
                // any other failure in decoding or upload is rethrown as a 500 with the original
                // message.
                throw new HttpRequestException(ex.Message, null, HttpStatusCode.InternalServerError);
            }
            // The database row is written only after the blob upload succeeds, so the stored URL
            // names an uploaded blob; an empty brand name is sent as null.
            var sqlParameter = new Dictionary<string, Object>
                                {
                                    { "@BrandName", Convert.ToString(newBrandingModel.BrandName).IsNullOrEmpty() ? null : Convert.ToString(newBrandingModel.BrandName)! }
                                    , { "@LogoUrl", imageUrl.IsNullOrEmpty() ? null : imageUrl }
                                    , { "@ImageExtention", newBrandingModel.ImageExtension.ToLower() }
                                    , { "@StatementType", SQLConstants.INSERT }
                                };
            await _executeProcedure.ExecuteWriteProcedure(sqlParameter, SQLConstants.BRANDING_SP);
            // Returns what was stored, including the lowercased extension.
            return new BrandingModel
            {
                BrandName = newBrandingModel.BrandName,
                LogoUrl = imageUrl.IsNullOrEmpty() ? null : imageUrl,
                ImageExtension = newBrandingModel.ImageExtension.ToLower()
            };
        }

        /// <summary>
        /// Update the branding data
        /// </summary>
        /// <param name="brandingModel"></param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException"></exception>
        [ExcludeFromCodeCoverage]
        public async Task<BrandingModel> UpdateBrandingDetail(PostBrandingModel brandingModel)
        {
            // Updating needs an existing record, otherwise the call fails with 404.
            var existingBrandingModel = await GetBrandingModel();
            if (existingBrandingModel is null)
            {
                throw new HttpRequestException(MessageConstants.IMAGE_DOESNT_EXISTS, null, HttpStatusCode.NotFound);
            }

            // Without new image data only the name changes: the existing logo URL and extension
            // are written back, and an empty brand name falls back to the stored one.
            if (string.IsNullOrEmpty(brandingModel.Base64String) || string.IsNullOrWhiteSpace(brandingModel.Base64String))
            {
                var sqlParameterUpdate = new Dictionary<string, Object>
                                    {
                                        { "@BrandName", (brandingModel.BrandName.IsNullOrEmpty() ? existingBrandingModel.BrandName : brandingModel.BrandName)! }
                                          , { "@LogoUrl", existingBrandingModel.LogoUrl }
                                          , { "@ImageExtention", existingBrandingModel.ImageExtension }
                                          , { "@StatementType", SQLConstants.UPDATE }
                                    };
                await _executeProcedure.ExecuteWriteProcedure(sqlParameterUpdate, SQLConstants.BRANDING_SP);
                return new BrandingModel
                {
                    BrandName = brandingModel.BrandName.IsNullOrEmpty() ? existingBrandingModel.BrandName : brandingModel.BrandName,
                    LogoUrl = existingBrandingModel.LogoUrl,
                    ImageExtension = existingBrandingModel.ImageExtension
                };
            }

            var containerName = _tokenManager.GetBlobContainerName();
            // The blob name is everything after the first occurrence of the container name
            // followed by a slash; for container logos and a URL ending in /logos/Acme-1.png,
            // startIndex lands just past logos/ and blobName is Acme-1.png.
            var startIndex = existingBrandingModel.LogoUrl.IndexOf(containerName + "/") + containerName.Length + 1;
            var length = existingBrandingModel.LogoUrl.Length - startIndex;
            var blobName = existingBrandingModel.LogoUrl.Substring(startIndex, length);
            string imageUrl;
            try
            {
                if (!MessageConstants.IMAGE_FORMATS_LIST.Contains(brandingModel.ImageExtension))
                {
                    throw new HttpRequestException(MessageConstants.INVALID_IMAGE_EXTENTION, null, HttpStatusCode.BadRequest);
                }

                var blobClient = _tokenManager.GetBlobClient(blobName);
                // The stored blob must still exist; if it does not, the update fails with 404
                // before anything is uploaded.
                var blobExists = (await blobClient.ExistsAsync()).Value;
                if (blobExists)
                {
                    var format = DateTime.UtcNow.ToString("ddMMyyyyHHmmss");
                    // The replacement gets a fresh timestamped name, built the same way as in
                    // UploadBrandingDetail.
                    var newBlobName = $"{brandingModel.BrandName}-{format}.{brandingModel.ImageExtension.ToLower()}";
                    var newBlobClient = _tokenManager.GetBlobClient(newBlobName);
                    var base64Data = Regex.Replace(brandingModel.Base64String, MessageConstants.IMAGE_FORMATS, string.Empty);
                    var binData = Convert.FromBase64String(base64Data);
                    var options = new BlobUploadOptions
                    {
                        HttpHeaders = new BlobHttpHeaders { ContentType = "image/" + brandingModel.ImageExtension.ToLower() }
                    };
                    using var stream = new MemoryStream(binData);
                    stream.Seek(0, SeekOrigin.Begin);
                    await newBlobClient.UploadAsync(stream, options);
                    // The old blob is deleted only after the new upload has succeeded, and the
                    // delete is skipped when both names are equal, so the just-uploaded blob is
                    // not removed.
                    if (newBlobName != blobName)
                    {
                        await blobClient.DeleteIfExistsAsync();
                    }
                    imageUrl = newBlobClient.Uri.ToString();
                }
                else
                {
                    // Thrown inside the try but passed through by the filter below, so it keeps
                    // its 404.
                    throw new HttpRequestException(MessageConstants.IMAGE_DOESNT_EXISTS_ON_BLOB, null, HttpStatusCode.NotFound);
                }
            }
            catch (Exception ex) when (ex is not HttpRequestException)
            {
                throw new HttpRequestException(ex.Message, null, HttpStatusCode.InternalServerError);
            }
            // Unlike the path without an image, an empty brand name here is sent as null rather
            // than replaced by the stored one.
            var sqlParameter = new Dictionary<string, Object>
                                {
                                    { "@BrandName", Convert.ToString(brandingModel.BrandName).IsNullOrEmpty() ? null : Convert.ToString(brandingModel.BrandName)! }
                                    , { "@LogoUrl", Convert.ToString(imageUrl).IsNullOrEmpty() ? null : Convert.ToString(imageUrl)! }
                                    , { "@ImageExtention", brandingModel.ImageExtension.ToLower() }
                                    , { "@StatementType", SQLConstants.UPDATE }
                                };
            await _executeProcedure.ExecuteWriteProcedure(sqlParameter, SQLConstants.BRANDING_SP);
            return new BrandingModel
            {
                BrandName = brandingModel.BrandName,
                LogoUrl = imageUrl,
                ImageExtension = brandingModel.ImageExtension.ToLower()
            };
        }

        /// <summary>
        /// Delete Brading data
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public async Task<bool> DeleteBrandingDetail()
        {
            // With no record there is nothing to delete, so false is returned without touching
            // storage.
            var existingBrandingModel = await GetBrandingModel();
            if (existingBrandingModel is null)
            {
                return false;
            }
            var containerName = _tokenManager.GetBlobContainerName();
            // Cuts the blob name from the stored URL the same way as UpdateBrandingDetail.
            var startIndex = existingBrandingModel.LogoUrl.IndexOf(containerName + "/") + containerName.Length + 1;
            var length = existingBrandingModel.LogoUrl.Length - startIndex;
            var blobName = existingBrandingModel.LogoUrl.Substring(startIndex, length);
            BlobClient blobClient = _tokenManager.GetBlobClient(blobName);
            // DeleteIfExistsAsync reports whether a blob was actually removed; a missing blob is
            // not treated as an error.
            var blobExists = await blobClient.DeleteIfExistsAsync();
            var sqlParameter = new Dictionary<string, Object>
                                {
                                    {"@StatementType", SQLConstants.DELETE}
                                };
            // The database record is deleted whether or not the blob was there, so the returned
            // value only tells the caller whether the image existed in storage.
            await _executeProcedure.ExecuteWriteProcedure(sqlParameter, SQLConstants.BRANDING_SP);
            return blobExists;
        }
    }
}
