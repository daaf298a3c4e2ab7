// Stand-in for the NativeMedia package (Xamarin.MediaGallery: capture a photo with the device
// camera), not served here. There is no camera: the "camera" hands back the image file named by the
// environment variable NATIVEMEDIA_CAPTURE_FILE, and gives null (the user cancelled) without one.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NativeMedia
{
    public interface IMediaFile : IDisposable
    {
        string Extension { get; }
        Task<Stream> OpenReadAsync();
    }

    public static class MediaGallery
    {
        public const string CaptureFileVariable = "NATIVEMEDIA_CAPTURE_FILE";

        public static Task<IMediaFile> CapturePhotoAsync(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            var path = Environment.GetEnvironmentVariable(CaptureFileVariable);
            return Task.FromResult<IMediaFile>(string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new MediaFile(path));
        }

        private sealed class MediaFile : IMediaFile
        {
            private readonly string m_path;

            public MediaFile(string path) { m_path = path; }

            public string Extension => Path.GetExtension(m_path).TrimStart('.');

            public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(m_path));

            public void Dispose() { }
        }
    }
}
