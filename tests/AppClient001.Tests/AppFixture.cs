using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppClient.Code;
using AppClient.Code.Common;
using FormsHost;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

// App, Config, the caches and SynchData are static: UI tests run one at a time ("AppState").
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppClient001.Tests
{
    /// <summary>
    /// The operator app as a user meets it, for UI tests: a fresh APPCLIENT_HOME, OperatorServer
    /// in-process on a free port with its seed, APPCLIENT_DS_URL pointed at it, Host001's device
    /// stand-ins, then the real App on a FormsHost Host. One per test
    /// (<c>using var f = new AppFixture();</c>, in <c>[Collection("AppState")]</c>).
    /// Config keeps its in-memory values from earlier tests, as the app's memory would.
    /// </summary>
    sealed class AppFixture : IDisposable
    {
        static readonly HttpClient Http = new HttpClient();
        readonly string oldHome = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
        readonly WebApplication server;
        int requests;

        /// <summary>The settings folder of this run, and OperatorServer's base address ("https://localhost:port/").</summary>
        public readonly string Home, Url;
        public Host Host { get; private set; }
        public AppClient.App App { get; private set; }

        /// <summary>How many API/Client requests the app has sent to the server.</summary>
        public int Requests => Volatile.Read(ref requests);

        public AppFixture()
        {
            Home = Directory.CreateTempSubdirectory("appclient001-ui-").FullName;
            Environment.SetEnvironmentVariable("APPCLIENT_HOME", Home);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"https://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            server = OperatorServer.ServerApp.Create(Url.TrimEnd('/'));
            server.Use((ctx, next) => { if (ctx.Request.Path.StartsWithSegments("/API/Client")) Interlocked.Increment(ref requests); return next(); });
            Task.Run(() => server.StartAsync()).GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("APPCLIENT_DS_URL", Url);
            Start();
        }

        /// <summary>Launches the app (again, as reopening it on the phone): the settings stay.</summary>
        public Host Start()
        {
            if (App != null) EndRun();
            Platform.Init();
            Host001.Program.RegisterDevice();
            return Host = new Host(App = new AppClient.App());
        }

        /// <summary>On LoginPage: fills account, operator and password and taps the login button.</summary>
        public void Submit(string account, string name, string password)
        {
            Host.Type("AccountID", account);
            Host.Type("OperatorName", name);
            Host.Type("Password", password);
            Host.Tap("btnLogin");
        }

        /// <summary>Logs in from LoginPage (alice by default) and waits for MainPage.</summary>
        public void LogIn(string name = "alice", string password = "alice123")
        {
            Submit("1000", name, password);
            Assert.True(Host.WaitFor("== page AppClient.Pages.MainPage"), Host.Screen());
        }

        /// <summary>The server's JSON answer to GET <paramref name="path"/> (e.g. "state/operator/1"), or to a POST of the url-encoded <paramref name="form"/>.</summary>
        public JObject Call(string path, string form = null)
        {
            var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, Url + path.TrimStart('/'));
            if (form != null) request.Content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            string text = Http.Send(request).Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return text.Length == 0 ? null : JObject.Parse(text);
        }

        /// <summary>Whether SynchData's long-poll worker is running.</summary>
        public static bool Syncing =>
            ((BackgroundWorker)typeof(SynchData).GetField("bgw", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SynchData.Instance)).IsBusy;

        /// <summary>Ends the app's run as the end of its process would: a running log-in ends, the sync stops (its
        /// held request too) and its worker is waited for, so that the next run's login can start it again.</summary>
        void EndRun()
        {
            MessagingCenter.Unsubscribe<SynchData, string>(App, "syncherror");
            var http = typeof(SynchData).GetField("httpHelper", BindingFlags.Instance | BindingFlags.NonPublic);
            // A log-in under way (MainPage's AutoLogin) stores its RunState in the settings: let it end (on the main thread) first.
            var logining = typeof(SynchData).GetField("IsLogining", BindingFlags.Static | BindingFlags.NonPublic);
            Host.WaitFor(_ => !(bool)logining.GetValue(null), 40);
            // A reply already on its way restarts the loop: stop (and abort) until the worker stays idle;
            // a held synch ends within the server's hold (25 s). A worker left busy would never start again.
            Host.WaitFor(_ => { AppGlobal.Stop(); (http.GetValue(SynchData.Instance) as HttpHelper)?.WebRequest?.Abort(); return !Syncing; }, 40);
        }

        public void Dispose()
        {
            EndRun();
            Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
            ((IDisposable)server).Dispose();
            Environment.SetEnvironmentVariable("APPCLIENT_DS_URL", null);
            Environment.SetEnvironmentVariable("APPCLIENT_HOME", oldHome);
        }
    }
}
