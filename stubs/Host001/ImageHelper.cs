// Stands in for the phone's image scaling (001's IImageHelper): there is no image library here, so
// the picture's bytes come back as they are.
using AppClient.Code;

namespace Host001
{
    public class ImageHelper : IImageHelper
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height) => imageData;
    }
}
