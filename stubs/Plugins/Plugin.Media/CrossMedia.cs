// Stand-in for the Xam.Plugin.Media package, which is not served here: the camera of this
// machine takes a small blank PNG.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }

    public class Media
    {
        // A 1x1 white PNG image.
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==";

        public bool IsCameraAvailable { get; private set; }
        public bool IsTakePhotoSupported { get; private set; }

        public Task<bool> Initialize()
        {
            IsCameraAvailable = IsTakePhotoSupported = true;
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(new MediaFile(Convert.FromBase64String(BlankPng)));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        private readonly byte[] _bytes;

        public MediaFile(byte[] bytes)
        {
            _bytes = bytes;
        }

        public Stream GetStream()
        {
            return new MemoryStream(_bytes);
        }

        // The photo is held in memory: there is no file handle to release.
        public void Dispose()
        {
        }
    }
}
