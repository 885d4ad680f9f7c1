using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace AppClient.Code.Common
{
    /// <summary>
    /// Replies asked for with zip=1 come as base64 of gzip of UTF-8 JSON.
    /// </summary>
    public static class GZipUtil
    {
        /// <summary>
        /// base64, gunzip, UTF-8. Text that is already JSON (starts with { or [) is returned as it
        /// is, and so is text that is not base64 of gzip data.
        /// </summary>
        public static string DecompressString(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string t = text.TrimStart();
            if (t.StartsWith("{") || t.StartsWith("[")) return text;
            try
            {
                byte[] data = Convert.FromBase64String(t);
                using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
            catch (FormatException)
            {
                return text;
            }
            catch (InvalidDataException)
            {
                return text;
            }
        }
    }
}
