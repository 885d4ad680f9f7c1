/*
 * Replaces the Android primary clipboard clip with the given text, as a plain-text clip under a
 * fixed label.
 */
using Android.Content;
using Android.App;

using AppClient.Code;

namespace AppClient.Droid
{
    public class ClipboardService : IClipboardService
    {
        public void CopyToClipboard(string text)
        {
            var clipboardManager = (ClipboardManager)Application.Context.GetSystemService(Android.Content.Context.ClipboardService);
            var clipData = ClipData.NewPlainText("Android Clipboard", text);
            clipboardManager.PrimaryClip = clipData;
        }
    }
}
