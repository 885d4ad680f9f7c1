// Stand-in for FFImageLoading.Transformations (not served here): CircleTransformation only marks
// an image as drawn in a circle; with no renderer nothing is clipped.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
