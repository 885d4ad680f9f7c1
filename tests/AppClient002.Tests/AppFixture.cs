using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using AppClient;
using FormsHost;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppClient002.Tests
{
    /// <summary>
    /// The car-wash app as a user meets it, for UI tests: a fresh APPCLIENT_HOME, WashServer in-process
    /// on a free port with its seed, APPCLIENT_WASH_URL pointed at it, Host002's device side, then the
    /// real App on a FormsHost Host. Use one per test (<c>using var f = new AppFixture();</c>).
    /// </summary>
    sealed class AppFixture : IDisposable
    {
        static readonly HttpClient Http = new HttpClient();
        readonly string oldHome = Environment.GetEnvironmentVariable("APPCLIENT_HOME");
        readonly WebApplication server;

        /// <summary>The settings folder of this run, and WashServer's base address ("http://localhost:port/").</summary>
        public readonly string Home, Url;
        public Host Host { get; private set; }

        public AppFixture()
        {
            Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "appclient002-ui-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("APPCLIENT_HOME", Home);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            server = WashServer.ServerApp.Create(Url.TrimEnd('/'));
            System.Threading.Tasks.Task.Run(() => server.StartAsync()).GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", Url);
            Start();
        }

        /// <summary>Launches the app (again, as reopening it on the phone): the settings stay.</summary>
        public Host Start()
        {
            // A new run starts as a new process does: no page of an earlier run still hears messages.
            var subscriptions = typeof(Xamarin.Forms.MessagingCenter).GetField("_subscriptions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            ((System.Collections.IDictionary)subscriptions.GetValue(Xamarin.Forms.MessagingCenter.Instance)).Clear();
            Platform.Init();
            Host002.Program.RegisterDevice();
            return Host = new Host(new App());
        }

        /// <summary>On LoginPage: types the number, turns the TOS switch on, sends; returns the code of the "~~ sms" line.</summary>
        public string SendCode(string phone)
        {
            Host.Type("912345678", phone);
            Host.Toggle("switchTOS");
            Host.Tap("Enviar código de confirmación");
            Assert.True(Host.WaitFor("VerificationCodePage"), Host.Screen());
            return Host.Printed.Last(l => l.StartsWith("~~ sms ")).Substring("~~ sms ".Length);
        }

        /// <summary>On VerificationCodePage: one digit a box, then "Verificar Código".</summary>
        public void EnterCode(string code)
        {
            var boxes = new[] { "one", "two", "three", "four", "five", "six" };
            for (int i = 0; i < boxes.Length; i++) Host.Type(boxes[i], code.Substring(i, 1));
            Host.Tap("Verificar Código");
        }

        /// <summary>A new user logs in by phone and saves the profile; ends on MainPage. Returns the user id.</summary>
        public string LogIn(string phone = "912345678", string name = "Ana", string lastName = "Rojas", string email = "ana@example.com")
        {
            EnterCode(SendCode(phone));
            Assert.True(Host.WaitFor("Completar datos Obligatorios"), Host.Screen());
            Host.Answer("Ok");
            Host.Type("entryName", name);
            Host.Type("Apellidos", lastName);
            Host.Type("mail@example.com", email);
            Host.Tap("Guardar y continuar");
            Host.Answer("Ok");
            Assert.True(Host.WaitFor(s => s.StartsWith("== page AppClient.Views.MainPage") && !s.Contains("MyProfilePage")), Host.Screen());
            return AppClient.Helpers.Settings.ClientId;
        }

        /// <summary>On MainPage: the menu button; waits for the MenuPage popup (MainPage pushes it from another thread).</summary>
        public void OpenMenu()
        {
            Host.Menu();
            Assert.True(Host.WaitFor("== popup AppClient.Views.MenuPage"), Host.Screen());
        }

        /// <summary>WashServer's answer to GET <paramref name="path"/> (relative to Url, e.g. "api/userinfo/u1").</summary>
        public JObject Get(string path) => Send(HttpMethod.Get, path, null);

        /// <summary>WashServer's answer to POST <paramref name="path"/> with <paramref name="body"/> as JSON (the washer's side, test hooks).</summary>
        public JObject Post(string path, object body = null) => Send(HttpMethod.Post, path, body);

        JObject Send(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, Url + path.TrimStart('/'));
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var text = Http.Send(request).Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return text.Length == 0 ? null : JObject.Parse(text);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("APPCLIENT_WASH_URL", null);
            Environment.SetEnvironmentVariable("APPCLIENT_HOME", oldHome);
            System.Threading.Tasks.Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
            ((IDisposable)server).Dispose();
        }
    }
}
