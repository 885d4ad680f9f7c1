// Stand-in for Xamarians.Media (not served here): the device's pictures are the files in
// $APPCLIENT_HOME/media/ (default ~/.appclient/media). The picker hands back the newest image
// there; the camera "takes" a photo by copying that image under the requested (or a new unique)
// name. With no image there, both answer a failed result, as a cancelled pick does.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarians.Media
{
    public enum MediaType
    {
        Image
    }

    public class CameraOption
    {
        public string FilePath { get; set; }
    }

    public class MediaResult
    {
        public bool IsSuccess { get; set; }
        public string FilePath { get; set; }
    }

    public class MediaService
    {
        static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        public static MediaService Instance { get; } = new MediaService();

        public string GetPublicDirectoryPath()
        {
            string home = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient");
            return Directory.CreateDirectory(Path.Combine(home, "media")).FullName;
        }

        public string GenerateUniqueFileName(string extension)
        {
            return "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + "." + extension;
        }

        string NewestImage()
        {
            return new DirectoryInfo(GetPublicDirectoryPath()).GetFiles()
                .Where(f => imageExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => f.FullName)
                .FirstOrDefault();
        }

        public Task<MediaResult> OpenMediaPickerAsync(MediaType type)
        {
            string path = NewestImage();
            return Task.FromResult(new MediaResult { IsSuccess = path != null, FilePath = path });
        }

        public Task<MediaResult> TakePhotoAsync(CameraOption option)
        {
            string source = NewestImage();
            if (source == null)
                return Task.FromResult(new MediaResult { IsSuccess = false });
            string target = option != null && !string.IsNullOrEmpty(option.FilePath)
                ? option.FilePath
                : Path.Combine(GetPublicDirectoryPath(), GenerateUniqueFileName(Path.GetExtension(source).TrimStart('.')));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
            return Task.FromResult(new MediaResult { IsSuccess = true, FilePath = target });
        }
    }
}
