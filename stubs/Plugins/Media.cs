// Stand-in for Plugin.Media (not served here), the phone's camera and gallery. The gallery is the
// folder named by PHONE_GALLERY (default: the user's Pictures folder). Taking a photo or video writes
// a blank placeholder file <Directory>/<Name> into it; picking returns the newest one there.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }
}

namespace Plugin.Media
{
    public class Media
    {
        static readonly string[] PhotoExtensions = { ".jpg", ".png", ".bmp", ".gif", ".webp" };
        static readonly string[] VideoExtensions = { ".mp4", ".3gp", ".mkv", ".webm" };

        static string Gallery =>
            Environment.GetEnvironmentVariable("PHONE_GALLERY") ?? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

        /// <summary>
        /// Always true here, while the plug-in reports what the device offers.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsPickVideoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Take(options));
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(Take(options));
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            return Task.FromResult(Pick(PhotoExtensions));
        }

        public Task<MediaFile> PickVideoAsync()
        {
            return Task.FromResult(Pick(VideoExtensions));
        }

        static MediaFile Take(StoreCameraMediaOptions options)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Gallery, options.Directory ?? "")).FullName;
            string path = Path.Combine(folder, options.Name);
            // Writes 1024 zero bytes instead of using the camera, and SaveToAlbum is never read.
            File.WriteAllBytes(path, new byte[1024]);
            return new MediaFile(path);
        }

        static MediaFile Pick(string[] extensions)
        {
            if (!Directory.Exists(Gallery))
                return null;
            // Chooses the newest matching file by itself, while the plug-in opens the gallery for
            // the user to choose.
            string newest = new DirectoryInfo(Gallery).EnumerateFiles("*", SearchOption.AllDirectories)
                .Where(f => extensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => f.FullName)
                .FirstOrDefault();
            return newest == null ? null : new MediaFile(newest);
        }
    }

    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }
}
