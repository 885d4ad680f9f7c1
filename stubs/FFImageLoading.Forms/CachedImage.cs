// Stand-in for FFImageLoading.Forms (not served here): CachedImage is a plain Image (no download
// cache, no renderer) that keeps the transformations the XAML gives it; ImageSourceConverter
// turns a string into an ImageSource the way the app's code-built pages need.
using System;
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }

    public class ImageSourceConverter : TypeConverter
    {
        // An absolute http(s) address becomes a uri source, anything else a file/resource name.
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            Uri uri;
            if (Uri.TryCreate(value, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                return ImageSource.FromUri(uri);
            return ImageSource.FromFile(value);
        }
    }
}

namespace FFImageLoading.Work
{
    // What a CachedImage's Transformations list holds (FFImageLoading.Transformations' classes).
    public interface ITransformation
    {
    }
}
