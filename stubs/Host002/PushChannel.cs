// Stands in for the phone's push service of 002 (the backend's order updates): long-polls
// WashServer's push queue (GET push/{token}/next?timeout=25) for this device's token (the
// DeviceToken that push_token registers, else the user id, under which the server queues while no
// token is registered) and hands each update to the app's handler on the main thread.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AppClient.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Host002
{
    public static class PushChannel
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static int started;

        /// <summary>Starts the one polling thread (again: nothing).</summary>
        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
                new Thread(Poll) { IsBackground = true, Name = "push" }.Start();
        }

        // The queue's address now: the server (APPCLIENT_WASH_URL) and the token; null before login.
        static string Address()
        {
            var token = string.IsNullOrEmpty(Settings.DeviceToken) ? Settings.ClientId : Settings.DeviceToken;
            if (string.IsNullOrEmpty(token))
                return null;
            var server = Environment.GetEnvironmentVariable("APPCLIENT_WASH_URL");
            return (string.IsNullOrEmpty(server) ? "http://localhost:7802/" : server).TrimEnd('/')
                + "/push/" + Uri.EscapeDataString(token) + "/next?timeout=25";
        }

        static void Poll()
        {
            while (true)
            {
                var address = Address();
                if (address == null) { Thread.Sleep(300); continue; }
                try
                {
                    using (var cancel = new CancellationTokenSource())
                    {
                        var next = client.GetAsync(address, cancel.Token);
                        // A new server or token (another run, a login) ends the wait on the old one.
                        while (Task.WaitAny(new Task[] { next }, 300) < 0)
                            if (Address() != address) cancel.Cancel();
                        using (var response = next.GetAwaiter().GetResult())
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                var update = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                                var data = update.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                                Device.BeginInvokeOnMainThread(() => PushNotificationHelper.OnMessageReceived(data));
                            }
                            else if (response.StatusCode != HttpStatusCode.NoContent)
                                Thread.Sleep(1000);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
