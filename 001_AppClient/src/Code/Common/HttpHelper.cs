using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace AppClient.Code.Common
{
    /// <summary>
    /// Posts form fields (and files) to a url with HttpWebRequest and reads the reply as text.
    /// One instance may be reused: AddPostKey("RESET", ...) empties the fields and files.
    /// </summary>
    public class HttpHelper
    {
        private readonly List<KeyValuePair<string, string>> _Keys = new List<KeyValuePair<string, string>>();
        private readonly List<Tuple<string, string, byte[]>> _Files = new List<Tuple<string, string, byte[]>>();
        private CookieContainer _Cookies = null;

        /// <summary>
        /// 2 = POST, the only mode the app uses.
        /// </summary>
        public int PostMode { get; set; } = 2;
        /// <summary>
        /// Seconds for the whole request, reply included.
        /// </summary>
        public int Timeout { get; set; } = 20;
        /// <summary>
        /// Keep the cookies that replies set and send them with later requests of this instance.
        /// </summary>
        public bool HandleCookies { get; set; } = true;
        public bool KeepAlive { get; set; } = false;

        public bool Error { get; private set; }
        public string ErrorMsg { get; private set; } = string.Empty;
        public HttpWebRequest WebRequest { get; private set; }
        public HttpWebResponse WebResponse { get; private set; }

        /// <summary>
        /// Adds a form field; the key "RESET" instead removes every field and file added so far.
        /// </summary>
        public void AddPostKey(string key, string value)
        {
            if (string.Compare(key, "RESET") == 0)
            {
                _Keys.Clear();
                _Files.Clear();
                return;
            }
            _Keys.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
        }

        /// <summary>
        /// Adds the file at path as a multipart part; false (with ErrorMsg) when it cannot be read.
        /// </summary>
        public bool AddPostFile(string name, string path)
        {
            try
            {
                _Files.Add(Tuple.Create(name, Path.GetFileName(path), File.ReadAllBytes(path)));
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds bytes as a multipart part named filename; false when there are none.
        /// </summary>
        public bool AddPostFile(string name, byte[] data, string filename)
        {
            if (data == null || data.Length == 0)
            {
                ErrorMsg = "file empty";
                return false;
            }
            _Files.Add(Tuple.Create(name, string.IsNullOrEmpty(filename) ? "file" : Path.GetFileName(filename), data));
            return true;
        }

        /// <summary>
        /// Posts the fields, form-urlencoded, or as multipart/form-data when a file was added, and
        /// returns the reply body. On failure returns "" with Error set and ErrorMsg telling why.
        /// </summary>
        public string GetUrl(string url)
        {
            Error = false;
            ErrorMsg = string.Empty;
            WebResponse = null;
            try
            {
#pragma warning disable SYSLIB0014 // HttpWebRequest is obsolete on .NET but still works; the callers use its Abort/Close.
                WebRequest = (HttpWebRequest)System.Net.WebRequest.Create(url);
#pragma warning restore SYSLIB0014
                WebRequest.Method = "POST";
                WebRequest.Timeout = Timeout * 1000;
                WebRequest.ReadWriteTimeout = Timeout * 1000;
                WebRequest.KeepAlive = KeepAlive;
                if (HandleCookies)
                {
                    WebRequest.CookieContainer = _Cookies ?? (_Cookies = new CookieContainer());
                }

                byte[] body;
                if (_Files.Count > 0)
                {
                    string boundary = "----AppClient" + DateTime.Now.Ticks.ToString("x");
                    WebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                    body = Multipart(boundary);
                }
                else
                {
                    WebRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                    var sb = new StringBuilder();
                    foreach (var kv in _Keys)
                    {
                        if (sb.Length > 0) sb.Append('&');
                        sb.Append(WebUtility.UrlEncode(kv.Key)).Append('=').Append(WebUtility.UrlEncode(kv.Value));
                    }
                    body = Encoding.UTF8.GetBytes(sb.ToString());
                }
                WebRequest.ContentLength = body.Length;
                using (Stream s = WebRequest.GetRequestStream())
                {
                    s.Write(body, 0, body.Length);
                }

                WebResponse = (HttpWebResponse)WebRequest.GetResponse();
                using (var reader = new StreamReader(WebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMsg = ex.Message;
                if (ex is WebException we && we.Response != null)
                {
                    WebResponse = we.Response as HttpWebResponse;
                }
                return string.Empty;
            }
        }

        private byte[] Multipart(string boundary)
        {
            using (var ms = new MemoryStream())
            {
                void Write(string text)
                {
                    byte[] b = Encoding.UTF8.GetBytes(text);
                    ms.Write(b, 0, b.Length);
                }
                foreach (var kv in _Keys)
                {
                    Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{kv.Key}\"\r\n\r\n{kv.Value}\r\n");
                }
                foreach (var f in _Files)
                {
                    Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{f.Item1}\"; filename=\"{f.Item2}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    ms.Write(f.Item3, 0, f.Item3.Length);
                    Write("\r\n");
                }
                Write($"--{boundary}--\r\n");
                return ms.ToArray();
            }
        }
    }
}
