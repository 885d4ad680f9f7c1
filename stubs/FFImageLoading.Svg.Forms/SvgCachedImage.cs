// Stand-in for FFImageLoading.Svg.Forms (not served here): SvgCachedImage is a CachedImage; with
// no renderer the .svg file is only named, never drawn.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
