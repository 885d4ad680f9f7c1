// Stand-in for Xamarians.CropImage (not served here): there is no image library or crop screen,
// so cropping hands back the picture it was given, unchanged; it fails only when that file is
// missing.
using System.IO;
using System.Threading.Tasks;

namespace Xamarians.CropImage
{
    public enum CropRatioType
    {
        Square
    }

    public class CropResult
    {
        public bool IsSuccess { get; set; }
        public string FilePath { get; set; }
    }

    public class CropImageService
    {
        public static CropImageService Instance { get; } = new CropImageService();

        public Task<CropResult> CropImage(string filePath, CropRatioType ratioType)
        {
            bool exists = !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
            return Task.FromResult(new CropResult { IsSuccess = exists, FilePath = exists ? filePath : null });
        }
    }
}
