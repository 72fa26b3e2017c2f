/*
 * Names the storage account, container and account URL that an export upload is sent to.
 */
namespace TELTARO.BIHub.API.Model
{
    public class BlobDetails
    {
        public string StorageAccountName { get; set; }
        public string ContainerName { get; set; }
        public string StorageAccountUrl { get; set; }
    }
}
