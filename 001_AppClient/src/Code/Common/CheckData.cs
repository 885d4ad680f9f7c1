using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AppClient.Code.Models;
using Newtonsoft.Json.Linq;

namespace AppClient.Code.Common
{
    /// <summary>
    /// Tolerant conversions of server values (JToken, string or any object) and small text helpers.
    /// The Check_* methods are also extensions, as in key.Check_Long().
    /// </summary>
    public static class CheckData
    {
        /// <summary>
        /// The text of a value: null and JSON null give null, a JValue its raw value, other tokens
        /// their JSON.
        /// </summary>
        private static string Text(object obj)
        {
            if (obj == null) return null;
            if (obj is JValue jv) return jv.Value == null ? null : Convert.ToString(jv.Value, CultureInfo.InvariantCulture);
            if (obj is IConvertible c) return c.ToString(CultureInfo.InvariantCulture);
            return obj.ToString();
        }

        public static long Check_Long(this object obj)
        {
            string s = Text(obj);
            if (string.IsNullOrWhiteSpace(s)) return 0;
            if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d >= long.MinValue && d <= long.MaxValue) return (long)d;
            return 0;
        }

        public static int Check_Int(this object obj)
        {
            long l = Check_Long(obj);
            return l > int.MaxValue || l < int.MinValue ? 0 : (int)l;
        }

        /// <summary>
        /// True for "true" (any case) and for a non-zero number; everything else is false.
        /// </summary>
        public static bool Check_Bool(this object obj)
        {
            string s = Text(obj);
            if (string.IsNullOrWhiteSpace(s)) return false;
            if (bool.TryParse(s.Trim(), out bool b)) return b;
            return Check_Long(s) != 0;
        }

        public static string Check_String(this object obj)
        {
            return Text(obj) ?? string.Empty;
        }

        /// <summary>
        /// The host of a url, lower case ("https://www.Baidu.com/s?wd=x" gives "www.baidu.com"); a
        /// url without a scheme is read as http; empty when it cannot be read.
        /// </summary>
        public static string GetDomain(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return string.Empty;
            url = url.Trim();
            if (!url.Contains("://")) url = "http://" + url;
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.Host.ToLowerInvariant() : string.Empty;
        }

        public static bool IsMobile(string useragent)
        {
            if (string.IsNullOrEmpty(useragent)) return false;
            return Regex.IsMatch(useragent, "mobile|android|iphone|ipad|ipod|windows phone", RegexOptions.IgnoreCase);
        }

        public static SearchEngine CheckSearchEngine(string domain)
        {
            domain = (domain ?? string.Empty).ToLowerInvariant();
            if (domain.Contains("baidu.")) return SearchEngine.baidu;
            if (domain.Contains("google.")) return SearchEngine.google;
            if (domain.Contains("bing.")) return SearchEngine.bing;
            if (domain.Contains("sogou.")) return SearchEngine.sogou;
            if (domain.Contains("so.com") || domain.Contains("360.cn")) return SearchEngine.so360;
            if (domain.Contains("sm.cn")) return SearchEngine.sm;
            return SearchEngine.none;
        }

        /// <summary>
        /// The search words of a search engine's result url (wd, word, q, query or keyword), or empty.
        /// </summary>
        public static string GetSearchKey(string url)
        {
            if (string.IsNullOrEmpty(url)) return string.Empty;
            int i = url.IndexOf('?');
            if (i < 0) return string.Empty;
            var query = HttpUtility.ParseQueryString(url.Substring(i + 1));
            foreach (string key in new[] { "wd", "word", "q", "query", "keyword" })
            {
                if (!string.IsNullOrEmpty(query[key])) return query[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Text of an HTML fragment: br, p and div ends become line breaks, tags are dropped and
        /// entities decoded (&amp;nbsp; to a plain space); the result is trimmed.
        /// </summary>
        public static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            string s = Regex.Replace(html, @"<br\s*/?>|</p\s*>|</div\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(s).Replace('\u00a0', ' ').Trim();
        }

        /// <summary>
        /// Like HtmlToText, on one line: every run of white space becomes one space.
        /// </summary>
        public static string HtmlToText1(string html)
        {
            return Regex.Replace(HtmlToText(html), @"\s+", " ");
        }

        /// <summary>
        /// Splits message HTML into pieces in order: text (kind 0), faces (kind 1: an img with
        /// ctag="face" or a src under /faces/) and other images (kind 2), each with its src.
        /// </summary>
        public static List<MessageContentItem> ConvertToContentList(string html)
        {
            var list = new List<MessageContentItem>();
            if (string.IsNullOrEmpty(html)) return list;
            int pos = 0;
            foreach (Match m in Regex.Matches(html, @"<img\b[^>]*>", RegexOptions.IgnoreCase))
            {
                AddText(list, html.Substring(pos, m.Index - pos));
                pos = m.Index + m.Length;
                Match src = Regex.Match(m.Value, @"src\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
                if (!src.Success) continue;
                string url = src.Groups[1].Success ? src.Groups[1].Value : src.Groups[2].Success ? src.Groups[2].Value : src.Groups[3].Value;
                bool face = Regex.IsMatch(m.Value, @"ctag\s*=\s*[""']?face", RegexOptions.IgnoreCase) || url.Contains("/faces/");
                list.Add(new MessageContentItem() { content = WebUtility.HtmlDecode(url), kind = face ? 1 : 2 });
            }
            AddText(list, html.Substring(pos));
            return list;
        }

        private static void AddText(List<MessageContentItem> list, string html)
        {
            string text = HtmlToText(html);
            if (text.Length > 0) list.Add(new MessageContentItem() { content = text, kind = 0 });
        }

        /// <summary>
        /// A byte count for people: 512 gives "512B", 1536 "1.5KB", then MB and GB.
        /// </summary>
        public static string GetFileSize(long size)
        {
            if (size < 1024) return size + "B";
            string[] units = { "KB", "MB", "GB" };
            double value = size;
            int i = -1;
            do { value /= 1024; i++; } while (value >= 1024 && i < units.Length - 1);
            return value.ToString("0.##", CultureInfo.InvariantCulture) + units[i];
        }

        /// <summary>
        /// Address of a static map image centred on a location message's Location_X (latitude) and
        /// Location_Y (longitude), with a marker there.
        /// </summary>
        public static string GetStaticMap(string x, string y)
        {
            return $"https://staticmap.openstreetmap.de/staticmap.php?center={x},{y}&zoom=15&size=400x200&markers={x},{y},red-pushpin";
        }

        /// <summary>
        /// A password is 8 to 16 visible ASCII characters (digits, letters, symbols), no spaces.
        /// </summary>
        public static bool VerifyPassword(string pwd)
        {
            return !string.IsNullOrEmpty(pwd) && Regex.IsMatch(pwd, @"^[\x21-\x7E]{8,16}$");
        }

        /// <summary>
        /// A new id for a message sent from this client; the server echoes it back as clientmsgid.
        /// </summary>
        public static string GetClientMsgID()
        {
            return StringHelper.GetGuidLongString();
        }
    }
}
