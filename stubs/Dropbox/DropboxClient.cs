// Stand-in for Dropbox.Api (DropboxClient and the Files routes the app calls): the Dropbox service is a folder,
// $ONYX_DROPBOX_DIR (default <temp>/onyx-dropbox); Dropbox paths map to paths below it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dropbox.Api
{
    /// <summary>
    /// Serves Dropbox calls from a local folder: each Dropbox path, with leading slashes trimmed,
    /// is combined under the root folder. A path with nothing there fails with ApiException.
    /// </summary>
    public class ApiException<TError> : Exception
    {
        public ApiException(string message) : base(message)
        {
        }
    }

    public sealed class DropboxClient : IDisposable
    {
        /// <summary>
        /// The access token is ignored here, unlike Dropbox.Api, which sends it to authenticate
        /// each call.
        /// </summary>
        public DropboxClient(string accessToken)
        {
            var root = Environment.GetEnvironmentVariable("ONYX_DROPBOX_DIR");
            Files = new Files.FilesUserRoutes(string.IsNullOrEmpty(root) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "onyx-dropbox") : root);
        }

        public Files.FilesUserRoutes Files { get; }

        public void Dispose()
        {
        }
    }
}

namespace Dropbox.Api.Files
{
    public class GetMetadataError
    {
    }

    public class Metadata
    {
        public bool IsFolder { get; internal set; }
        public string PathDisplay { get; internal set; }
    }

    public sealed class WriteMode
    {
        public sealed class Overwrite
        {
            public static readonly WriteMode Instance = new WriteMode();
        }
    }

    public sealed class DownloadResponse : IDisposable
    {
        readonly string _file;

        internal DownloadResponse(string file)
        {
            _file = file;
        }

        public Task<byte[]> GetContentAsByteArrayAsync()
        {
            return File.ReadAllBytesAsync(_file);
        }

        public void Dispose()
        {
        }
    }

    public sealed class FilesUserRoutes
    {
        readonly string _root;

        internal FilesUserRoutes(string root)
        {
            _root = root;
        }

        string Local(string path)
        {
            return Path.Combine(_root, path.TrimStart('/'));
        }

        public Task<Metadata> GetMetadataAsync(string path)
        {
            var local = Local(path);
            if (!Directory.Exists(local) && !File.Exists(local))
            {
                return Task.FromException<Metadata>(new ApiException<GetMetadataError>("path/not_found: " + path));
            }

            return Task.FromResult(new Metadata { IsFolder = Directory.Exists(local), PathDisplay = path });
        }

        public Task<Metadata> CreateFolderV2Async(string path)
        {
            Directory.CreateDirectory(Local(path));
            return Task.FromResult(new Metadata { IsFolder = true, PathDisplay = path });
        }

        /// <summary>
        /// The write mode is ignored, so an existing file is always overwritten, unlike
        /// Dropbox.Api, which honours the mode.
        /// </summary>
        public async Task<Metadata> UploadAsync(string path, WriteMode mode = null, Stream body = null)
        {
            var local = Local(path);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (var file = File.Create(local))
            {
                await body.CopyToAsync(file);
            }

            return new Metadata { PathDisplay = path };
        }

        public Task<DownloadResponse> DownloadAsync(string path)
        {
            var local = Local(path);
            if (!File.Exists(local))
            {
                return Task.FromException<DownloadResponse>(new ApiException<GetMetadataError>("path/not_found: " + path));
            }

            return Task.FromResult(new DownloadResponse(local));
        }
    }
}
