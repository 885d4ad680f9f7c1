/*
 * Resizes images with Android Bitmap APIs. ResizeImage decodes encoded bytes, scales them to
 * exactly the requested size without filtering and re-encodes them as JPEG at quality 100.
 * ZoomImage scales an existing Bitmap to the given size through a matrix, with filtering. Neither
 * method keeps the aspect ratio.
 */
using System.Linq;
using AppClient.Code;
using Android.Graphics;
using System.IO;

namespace AppClient.Droid
{
    public class ImageHelper : IImageHelper
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // Load the bitmap 
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Width and height are truncated to whole pixels, so 99.9 becomes 99.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }

        public static Bitmap ZoomImage(Bitmap bgimage, double newWidth, double newHeight)
        {
            // 获取这个图片的宽和高
            float width = bgimage.Width;
            float height = bgimage.Height;
            // 创建操作图片的matrix对象
            Matrix matrix = new Matrix();

            // 计算宽高缩放率
            float scaleWidth = (float)newWidth / width;
            // For example, a 400x300 bitmap with newWidth 200 and newHeight 150 gives scales of
            // 0.5 and 0.5, so the result is 200x150.
            float scaleHeight = (float)newHeight / height;
            // 缩放图片动作
            matrix.PostScale(scaleWidth, scaleHeight);
            Bitmap bitmap = Bitmap.CreateBitmap(bgimage, 0, 0, (int)width, (int)height,
                    matrix, true);
            return bitmap;
        }

    }
}
