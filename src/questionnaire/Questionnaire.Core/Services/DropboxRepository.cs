/*
 * Wraps a DropboxClient authorised with a token from the ONYX_DROPBOX_TOKEN environment variable
 * and offers folder checks, folder creation, upload and download as blocking calls. Each method
 * waits on the SDK task with Result or Wait, so failures arrive wrapped in AggregateException.
 */
using System;
using System.IO;
using Dropbox.Api;
using Dropbox.Api.Files;

namespace Questionnaire.Core.Services
{
    // Copies of submitted inspections and their files in the office's Dropbox.
    public sealed class DropboxRepository : IDisposable
    {
        readonly DropboxClient _client = new DropboxClient(Environment.GetEnvironmentVariable("ONYX_DROPBOX_TOKEN") ?? "");

        public bool FolderExists(string path)
        {
            try
            {
                // Any GetMetadataError inside the AggregateException is read as no folder, and an
                // existing file at the path also gives false.
                return _client.Files.GetMetadataAsync(path).Result.IsFolder;
            }
            catch (AggregateException ex) when (ex.InnerException is ApiException<GetMetadataError>)
            {
                return false;
            }
        }

        public void CreateFolder(string path)
        {
            _client.Files.CreateFolderV2Async(path).Wait();
        }

        public string AddFile(string path, string filename, Stream content)
        {
            // Overwrite mode replaces a file already at path/filename.
            var metadata = _client.Files.UploadAsync(path + "/" + filename, WriteMode.Overwrite.Instance, body: content).Result;
            return metadata.PathDisplay;
        }

        public byte[] DownloadFile(string path)
        {
            using (var response = _client.Files.DownloadAsync(path).Result)
            {
                return response.GetContentAsByteArrayAsync().Result;
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
