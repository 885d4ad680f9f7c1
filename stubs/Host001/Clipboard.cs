// Stands in for the phone's clipboard (001's IClipboardService): keeps the text copied last.
using AppClient.Code;

namespace Host001
{
    public class Clipboard : IClipboardService
    {
        public static string Text { get; private set; }

        public void CopyToClipboard(string text) => Text = text;
    }
}
