using Azure.Storage.Blobs;

namespace DordaNix.Library.Core
{
    /// <summary>
    /// Uploads pictures through a container SAS URL, so no storage key is needed.
    /// </summary>
    public static class BlobStorageService
    {
        /// <summary>
        /// Saves the picture under the current month's images folder of the container and returns its URL (without the SAS query).
        /// </summary>
        public static async Task<string> SavePictureInBlobStorage(string customerId, string containerSasUrl, Stream inputStream, string fileName)
        {
            var blobContainerClient = new BlobContainerClient(new Uri(containerSasUrl));
            var yyyymm = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;
            var blobClient = blobContainerClient.GetBlobClient($"images_{yyyymm}/{fileName}");
            await blobClient.UploadAsync(inputStream, overwrite: true).ConfigureAwait(false);
            return blobClient.Uri.GetLeftPart(UriPartial.Path);
        }
    }
}
