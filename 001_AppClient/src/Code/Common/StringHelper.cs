using System;
using System.Linq;

namespace AppClient.Code.Common
{
    public static class StringHelper
    {
        /// <summary>
        /// A fresh unique id: the first 8 bytes of a new GUID as an unsigned decimal number.
        /// </summary>
        public static string GetGuidLongString()
        {
            return BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0).ToString();
        }

        /// <summary>
        /// Text of an HTML fragment on one line (see CheckData.HtmlToText1).
        /// </summary>
        public static string HtmlToTxt(string html)
        {
            return CheckData.HtmlToText1(html);
        }

        /// <summary>
        /// Adds item to a list kept as one string, once: ("a|b", "c", "|") gives "a|b|c", ("a|b",
        /// "b", "|") keeps "a|b", and an empty list gives "c".
        /// </summary>
        public static string MergeString(string list, string item, string separator)
        {
            if (string.IsNullOrEmpty(item)) return list ?? string.Empty;
            if (string.IsNullOrEmpty(list)) return item;
            if (list.Split(new[] { separator }, StringSplitOptions.None).Contains(item)) return list;
            return list + separator + item;
        }
    }
}
