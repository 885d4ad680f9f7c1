/*
 * A stub HTTP server on loopback for tests. The constructor finds a free port, starts the
 * listener, and starts a background loop that logs each request and writes the reply chosen by the
 * answer function. It then sets the environment variable that app addresses read. Dispose clears
 * the variable and closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace AppClient002.Tests
{
    /// <summary>
    /// An HttpListener on loopback answering each request with (status, JSON body); the app's
    /// addresses point at it through APPCLIENT_WASH_URL while it runs.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Each entry is "METHOD path body". It is written under a lock because the loop runs on a
        /// pool thread.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public string Url { get; }

        public LocalServer(Func<string, string, (int, string)> answer)
        {
            // Binding port 0 lets the system choose a free port. The probe is stopped so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // Once Dispose closes the listener, GetContextAsync throws, and returning here
                    // ends the loop.
                    try { c = await listener.GetContextAsync(); } catch { return; }
                    var body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    var request = c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery;
                    // An empty body leaves a trailing space, as in "GET /api/userinfo/u1 ".
                    lock (Requests) Requests.Add(request + " " + body);
                    var (status, text) = answer(request, body);
                    var bytes = Encoding.UTF8.GetBytes(text);
                    c.Response.StatusCode = status;
                    c.Response.ContentType = "application/json";
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
            });
            // The variable is set only after the listener has started, so any address built from
            // it reaches a server that is already listening.
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", Url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", null);
            listener.Close();
        }
    }
}
