/*
 * Contract for storing an exported report stream in blob storage, returning a string.
 */
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IBlobStorage
    {
        Task<string> UploadToBlobAsync(BlobDetails blob, Export exportStatus, MemoryStream exportStream);
    }
}
