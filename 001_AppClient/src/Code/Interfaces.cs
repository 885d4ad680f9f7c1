using System;

namespace AppClient.Code
{
    // Device services the pages get from DependencyService; the phone head implements them.

    public interface IToast
    {
        void ShortAlert(string message);
    }

    public interface IClipboardService
    {
        void CopyToClipboard(string text);
    }

    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
        string GetMyPicturesPath();
        string GetPublicDirectoryPath();
        string GetContentPath();
    }

    public interface IImageHelper
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }

    public interface IPlatformInfoService
    {
        string GetAppVersion();
    }

    /// <summary>
    /// Raises KeyboardChanged when the soft keyboard shows or hides (see KeyboardHelper).
    /// </summary>
    public interface IKeyboardHelper
    {
        event EventHandler<KeyboardHelperEventArgs> KeyboardChanged;
    }
}
