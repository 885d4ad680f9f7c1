using System.Security.Cryptography;
using System.Text;

namespace AppClient.Code.Common
{
    public static class Encryption
    {
        /// <summary>
        /// The code hides its key here (App calls Decrypt("&lt;ENCRYPTION_KEY&gt;", Config.EncryptKey)).
        /// No decoder is written: the input is handed back unchanged.
        /// </summary>
        public static string Decrypt(string key, string text)
        {
            return text;
        }

        /// <summary>
        /// The login protocol's password hash: MD5 of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string Encrypt32Bit(string text)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            var sb = new StringBuilder(32);
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
