/*
 * Reads and writes blobs in an Azure Storage container with the Azure.Storage.Blobs client,
 * building a new BlobContainerClient from the connection string on each call. Downloads go through
 * DownloadAsync, which turns a 404 into null instead of an exception.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace Questionnaire.Core.Services
{
    // The office's blob container: inspections, their files and the master data.
    public static class AzureStorage
    {
        public static async Task<bool> UploadFileAsync(string connectionString, string containerName, string filename, Stream stream)
        {
            var container = new BlobContainerClient(connectionString, containerName);
            // Creates the container on first upload; the true passed to UploadAsync overwrites an
            // existing blob of the same name.
            await container.CreateIfNotExistsAsync().ConfigureAwait(false);
            await container.GetBlobClient(filename).UploadAsync(stream, true).ConfigureAwait(false);
            return true;
        }

        public static async Task<byte[]> GetFileAsync(string connectionString, string containerName, string filename)
        {
            return await DownloadAsync(new BlobContainerClient(connectionString, containerName).GetBlobClient(filename)).ConfigureAwait(false);
        }

        // The file as it was first uploaded: its oldest version where the container keeps versions.
        public static async Task<byte[]> GetFileAsyncFirstVersion(string connectionString, string containerName, string filename)
        {
            var container = new BlobContainerClient(connectionString, containerName);
            var blob = container.GetBlobClient(filename);
            try
            {
                // Lists versions whose names start with filename, keeps exact-name matches only,
                // and takes the lowest VersionId in string order as the first.
                var first = container.GetBlobs(BlobTraits.None, BlobStates.Version, filename, default)
                    .Where(b => b.Name == filename && b.VersionId != null)
                    .OrderBy(b => b.VersionId)
                    .FirstOrDefault();
                // With no versions listed, the current blob is downloaded instead.
                if (first != null)
                {
                    blob = blob.WithVersion(first.VersionId);
                }
            }
            catch (RequestFailedException)
            {
            }

            // A failed version listing also ends here, downloading the current blob.
            return await DownloadAsync(blob).ConfigureAwait(false);
        }

        static async Task<byte[]> DownloadAsync(BlobClient blob)
        {
            try
            {
                var content = await blob.DownloadContentAsync().ConfigureAwait(false);
                return content.Value.Content.ToArray();
            }
            catch (RequestFailedException ex) when (ex.Status == 404)
            {
                // A missing blob gives null; other request failures still throw.
                return null;
            }
        }
    }
}
