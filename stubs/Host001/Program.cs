// Stands in for 001's Android main activity: sets up the phone-platform stand-in (FormsHost),
// registers the device stand-ins for 001's DependencyService interfaces, creates the real App and
// runs it on the text screen, reading verbs from standard input.
using System;
using System.IO;
using AppClient;
using AppClient.Code;
using Xamarin.Forms;

namespace Host001
{
    public static class Program
    {
        public static void Main()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APPCLIENT_HOME")))
                Environment.SetEnvironmentVariable("APPCLIENT_HOME", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".appclient", "001"));
            FormsHost.Platform.Init();
            RegisterDevice();
            var host = new FormsHost.Host(new App());
            host.Run(Console.In, Console.Out);
        }

        /// <summary>The device services 001 gets from DependencyService (tests register the same).</summary>
        public static void RegisterDevice()
        {
            DependencyService.Register<IToast, Toast>();
            DependencyService.Register<IClipboardService, Clipboard>();
            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<IImageHelper, ImageHelper>();
            DependencyService.Register<IPlatformInfoService, PlatformInfo>();
            DependencyService.Register<IAudioPlayer, AudioPlayer>();
            DependencyService.Register<IAudioRecorder, AudioRecorder>();
            DependencyService.Register<IKeyboardHelper, Keyboard>();
        }

        /// <summary>Shows a line on the FormsHost screen ("~~ ..."), the printing seam.</summary>
        internal static void Print(string line) =>
            MessagingCenter.Send<object, string>(new object(), FormsHost.Host.PrintMessage, "~~ " + line);
    }
}
