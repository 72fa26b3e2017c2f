/*
 * Uploads an exported report stream to an Azure Blob Storage container, authenticating with
 * DefaultAzureCredential, and returns the blob's URI, or an error message when the upload fails.
 */
using Azure.Storage.Blobs;
using Azure.Identity;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.PowerBI.Api.Models;
using System.Diagnostics.CodeAnalysis;

namespace TELTARO.BIHub.API.Common
{
    [ExcludeFromCodeCoverage]
    public class BlobStorage : IBlobStorage
    {
        public async Task<string> UploadToBlobAsync(BlobDetails blob, Export exportStatus, MemoryStream exportStream)
        {
            BlobContainerClient container = new(new Uri($"https://{blob.StorageAccountName}" + blob.StorageAccountUrl + "/" + blob.ContainerName), new DefaultAzureCredential());
            DateTime now = DateTime.Now;
            string blobName = exportStatus.ReportName + now.ToString();
            // Removes all characters except letters, digits and underscores, so spaces and
            // separators from the timestamp disappear; the extension is appended afterwards so its
            // dot survives.
            blobName = new string(blobName.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            blobName += exportStatus.ResourceFileExtension;
            BlobClient blobClient = container.GetBlobClient(blobName);
            string resourceLocation = null;
            try
            {
                // Passing true overwrites any existing blob with the same name.
                await blobClient.UploadAsync(exportStream, true);
                resourceLocation = blobClient.Uri.ToString();
            }
            catch (Azure.RequestFailedException uploadException)
            {
                // On failure this message is returned in place of a URI.
                resourceLocation = ("Upload to Azure Blob Storage failed: " + uploadException.Message);
                Console.WriteLine(resourceLocation);
            }
            // Rewinds the stream for reuse after the upload.
            exportStream.Position = 0;

            return resourceLocation;
        }
    }
}
