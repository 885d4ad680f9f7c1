// Stands in for 002's Android main activity and its countdown service: sets up the phone-platform
// stand-in (FormsHost), runs TaskCounter while a StartLongRunningTaskMessage asks for it (a
// StopLongRunningTaskMessage cancels it), creates the real App and runs it on the text screen,
// reading verbs from standard input.
using System;
using System.IO;
using System.Threading;
using AppClient;
using AppClient.Helpers;
using AppClient.Messages;
using Xamarin.Forms;

namespace Host002
{
    public static class Program
    {
        static readonly object Service = new object();
        static CancellationTokenSource counting;

        public static void Main()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APPCLIENT_HOME")))
                Environment.SetEnvironmentVariable("APPCLIENT_HOME", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient", "002"));
            FormsHost.Platform.Init();
            RegisterDevice();
            var host = new FormsHost.Host(new App());
            host.Run(Console.In, Console.Out);
        }

        /// <summary>What the phone side did for the app before it started (tests call it too); safe to call again.</summary>
        public static void RegisterDevice()
        {
            MessagingCenter.Unsubscribe<StartLongRunningTaskMessage>(Service, "StartLongRunningTaskMessage");
            MessagingCenter.Unsubscribe<StopLongRunningTaskMessage>(Service, "StopLongRunningTaskMessage");
            MessagingCenter.Subscribe<StartLongRunningTaskMessage>(Service, "StartLongRunningTaskMessage", m => Count(m.Time));
            MessagingCenter.Subscribe<StopLongRunningTaskMessage>(Service, "StopLongRunningTaskMessage", m => counting?.Cancel());
            // The push channel: WashServer's order updates for this device, handed to the app.
            PushChannel.Start();
        }

        // The countdown service: one TaskCounter at a time, sending "TickedMessage" each second.
        static async void Count(int seconds)
        {
            counting?.Cancel();
            var mine = counting = new CancellationTokenSource();
            try { await new TaskCounter().RunCounter(mine.Token, seconds); }
            catch (OperationCanceledException) { }
        }
    }
}
