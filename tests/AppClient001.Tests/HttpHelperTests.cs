/*
 * Tests HttpHelper's POST building against a local HttpListener that records each request's
 * content type and body and answers ok. It covers form encoding and the RESET key on a reused
 * helper, multipart uploads from a path or a byte array, and the error flags when nothing listens.
 * StartLoginTests also reuses Listener as a server whose replies are not JSON.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AppClient.Code.Common;
using Xunit;

namespace AppClient001.Tests
{
    public class HttpHelperTests
    {
        /// <summary>
        /// A loopback listener that answers each POST with "ok" and keeps its content type and body.
        /// </summary>
        internal sealed class Listener : System.IDisposable
        {
            private readonly HttpListener _http = new HttpListener();
            public readonly string Url;
            public readonly List<(string type, string body)> Posts = new List<(string, string)>();

            public Listener()
            {
                // Port 0 lets the OS pick a free port. The TcpListener is stopped at once so that
                // HttpListener can bind the same port through its URL prefix.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
                Url = $"http://127.0.0.1:{port}/";
                _http.Prefixes.Add(Url);
                _http.Start();
                // The accept loop runs on the thread pool. Once Dispose closes the listener,
                // GetContextAsync throws and the loop returns.
                Task.Run(async () =>
                {
                    while (_http.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = await _http.GetContextAsync(); } catch { return; }
                        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        {
                            // The loop's thread adds to Posts while a test reads it, hence the
                            // lock.
                            lock (Posts) Posts.Add((ctx.Request.ContentType, reader.ReadToEnd()));
                        }
                        byte[] reply = Encoding.UTF8.GetBytes("ok");
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() { _http.Close(); }
        }

        [Fact]
        public void Form_post_and_reset_on_a_reused_helper()
        {
            using (var server = new Listener())
            {
                var http = new HttpHelper() { KeepAlive = true, Timeout = 10 };
                http.AddPostKey("act", "synch");
                // A space, &, = and a non-ASCII character check that values are encoded as
                // WebUtility.UrlEncode does.
                http.AddPostKey("msg", "a b&c=中");
                Assert.Equal("ok", http.GetUrl(server.Url + "synch.ashx"));
                Assert.False(http.Error);

                // RESET clears the earlier keys, so the second body carries only ticks=5.
                http.AddPostKey("RESET", "");
                http.AddPostKey("ticks", "5");
                Assert.Equal("ok", http.GetUrl(server.Url + "synch.ashx"));

                Assert.StartsWith("application/x-www-form-urlencoded", server.Posts[0].type);
                Assert.Equal("act=synch&msg=" + WebUtility.UrlEncode("a b&c=中"), server.Posts[0].body);
                Assert.Equal("ticks=5", server.Posts[1].body);
            }
        }

        [Fact]
        public void Multipart_post_carries_fields_and_files()
        {
            using (var server = new Listener())
            {
                string path = Path.Combine(Path.GetTempPath(), "apc-upload-" + System.Guid.NewGuid() + ".txt");
                File.WriteAllText(path, "FILE-ONE");
                try
                {
                    var http = new HttpHelper();
                    http.AddPostKey("act", "sendimage");
                    Assert.True(http.AddPostFile("file", path));
                    Assert.True(http.AddPostFile("file", Encoding.UTF8.GetBytes("FILE-TWO"), "b.jpg"));
                    // An empty byte array and a missing file are both refused and leave no part in
                    // the body.
                    Assert.False(http.AddPostFile("file", new byte[0], "c.jpg"));
                    Assert.False(http.AddPostFile("file", path + ".missing"));
                    Assert.Equal("ok", http.GetUrl(server.Url + "uploadfile.ashx"));

                    var (type, body) = server.Posts[0];
                    Assert.StartsWith("multipart/form-data; boundary=", type);
                    Assert.Contains("name=\"act\"\r\n\r\nsendimage\r\n", body);
                    Assert.Contains($"name=\"file\"; filename=\"{Path.GetFileName(path)}\"", body);
                    Assert.Contains("FILE-ONE", body);
                    Assert.Contains("filename=\"b.jpg\"", body);
                    Assert.Contains("FILE-TWO", body);
                    Assert.DoesNotContain("c.jpg", body);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void An_unreachable_server_sets_error()
        {
            string url;
            // Disposing the listener frees the port, so the URL points at nothing.
            using (var server = new Listener()) url = server.Url;
            var http = new HttpHelper() { Timeout = 5 };
            http.AddPostKey("act", "login");
            // A failed request returns the empty string and reports through Error and ErrorMsg
            // instead of throwing.
            Assert.Equal("", http.GetUrl(url));
            Assert.True(http.Error);
            Assert.NotEmpty(http.ErrorMsg);
        }
    }
}
