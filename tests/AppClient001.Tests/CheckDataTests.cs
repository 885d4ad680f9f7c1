/*
 * Checks the client's static helpers with fixed inputs and exact outputs. It covers tolerant reads
 * of numbers, bools and strings from JSON tokens and raw text, and splitting chat HTML into text,
 * face and image parts. It also covers reading referrer URLs, byte-size labels, password rules,
 * merging delimited lists and unpacking base64 gzip replies.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using AppClient.Code;
using AppClient.Code.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppClient001.Tests
{
    public class CheckDataTests
    {
        [Fact]
        public void Checks_read_tokens_strings_and_nulls()
        {
            JObject jo = JObject.Parse("{\"id\":12,\"s\":\"34\",\"f\":\"12.7\",\"n\":null,\"t\":true,\"o\":{\"a\":1}}");
            Assert.Equal(12, CheckData.Check_Long(jo["id"]));
            Assert.Equal(34, CheckData.Check_Int(jo["s"]));
            // The string "12.7" yields 12, so a fraction is cut off rather than rounded.
            Assert.Equal(12, CheckData.Check_Long(jo["f"]));
            // A key that is absent indexes to null, and the reader turns that into 0 instead of
            // throwing.
            Assert.Equal(0, CheckData.Check_Long(jo["missing"]));
            Assert.Equal(0, CheckData.Check_Int("abc"));
            // Eleven digits exceed the int range, and the result is 0 rather than a wrapped
            // number.
            Assert.Equal(0, CheckData.Check_Int("99999999999"));
            Assert.Equal(56L, "56".Check_Long());
            Assert.True(CheckData.Check_Bool(jo["t"]));
            // Bool reads accept the strings "1" and "0" as well as JSON booleans, and a JSON null
            // reads as false.
            Assert.True(CheckData.Check_Bool("1"));
            Assert.False(CheckData.Check_Bool("0"));
            Assert.False(CheckData.Check_Bool(jo["n"]));
            Assert.Equal("", CheckData.Check_String(jo["n"]));
            Assert.Equal("", CheckData.Check_String(null));
            Assert.Equal("34", jo["s"].Check_String());
            // Reading an object token as a string gives JSON text that parses back to the same
            // field values.
            Assert.Equal(1, CheckData.Check_Int(JObject.Parse(CheckData.Check_String(jo["o"]))["a"]));
        }

        [Fact]
        public void Html_is_split_into_text_faces_and_images()
        {
            string html = "hi<img ctag=\"face\" src=\"http://h/Web/faces/qq/1.png\">there<br><img src='temps/a.jpg'/>&amp; more";
            var list = CheckData.ConvertToContentList(html);
            // The kinds are 0 for text, 1 for an img with ctag="face" and 2 for any other img; the
            // <br> adds no part of its own.
            Assert.Equal(new[] { 0, 1, 0, 2, 0 }, list.Select(m => m.kind).ToArray());
            // A single-quoted src is read too, and the &amp; in the trailing text is decoded to &.
            Assert.Equal(new[] { "hi", "http://h/Web/faces/qq/1.png", "there", "temps/a.jpg", "& more" }, list.Select(m => m.content).ToArray());
            Assert.Empty(CheckData.ConvertToContentList(""));
            // HtmlToText turns the closing paragraph into a newline and &nbsp; into a space, while
            // HtmlToText1 leaves single spaces instead.
            Assert.Equal("a\nb c", CheckData.HtmlToText("<p>a</p><b>b</b>&nbsp;c"));
            Assert.Equal("a b c", CheckData.HtmlToText1("<p>a</p>b<br/> c"));
        }

        [Fact]
        public void Referrers_sizes_and_passwords()
        {
            string refer = "https://www.Baidu.com/s?ie=utf-8&wd=%E5%AE%A2%E6%9C%8D";
            // The host is lowercased, and the scheme, path and query are dropped.
            Assert.Equal("www.baidu.com", CheckData.GetDomain(refer));
            Assert.Equal(SearchEngine.baidu, CheckData.CheckSearchEngine(CheckData.GetDomain(refer)));
            Assert.Equal("客服", CheckData.GetSearchKey(refer));
            Assert.Equal(SearchEngine.none, CheckData.CheckSearchEngine(CheckData.GetDomain("example.org/x")));
            Assert.Equal("", CheckData.GetSearchKey("http://example.org/page"));
            Assert.Equal("512B", CheckData.GetFileSize(512));
            // 1536 / 1024 = 1.5 is shown with one decimal, while 2 MB shows no trailing .0.
            Assert.Equal("1.5KB", CheckData.GetFileSize(1536));
            Assert.Equal("2MB", CheckData.GetFileSize(2 * 1024 * 1024));
            Assert.True(CheckData.VerifyPassword("abc12345!"));
            // Length decides these: 7 characters fail, 9 pass and 17 fail, while a space fails at
            // any length.
            Assert.False(CheckData.VerifyPassword("abc1234"));
            Assert.False(CheckData.VerifyPassword("abc 12345"));
            Assert.False(CheckData.VerifyPassword("abcdefgh123456789"));
            // The item is appended only when it is not already one of the entries, and a null list
            // yields the item alone.
            Assert.Equal("a|b|c", StringHelper.MergeString("a|b", "c", "|"));
            Assert.Equal("a|b", StringHelper.MergeString("a|b", "b", "|"));
            Assert.Equal("c", StringHelper.MergeString(null, "c", "|"));
        }

        [Fact]
        public void Gzip_replies_are_unpacked_and_plain_json_passes()
        {
            string json = "{\"IsError\":false,\"Msg\":\"中文\"}";
            var ms = new MemoryStream();
            // leaveOpen keeps ms usable after this block, whose dispose writes the gzip trailer
            // that decompression needs.
            using (var gz = new GZipStream(ms, CompressionMode.Compress, true))
            {
                byte[] b = Encoding.UTF8.GetBytes(json);
                gz.Write(b, 0, b.Length);
            }
            Assert.Equal(json, GZipUtil.DecompressString(System.Convert.ToBase64String(ms.ToArray())));
            // Text that is not base64 gzip, whether JSON or an error message, comes back
            // unchanged.
            Assert.Equal(json, GZipUtil.DecompressString(json));
            Assert.Equal("connect err", GZipUtil.DecompressString("connect err"));
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", Encryption.Encrypt32Bit("123456"));
        }
    }
}
