// Stands in for the Xamarin.Essentials members the apps call (Connectivity, MainThread, AppInfo,
// Share, DeviceDisplay). The device is this host: it has a network, its main thread is the Forms
// main-thread queue (an action given on the main thread runs at once, as the library's does), its
// version is the entry assembly's, a share is shown on the screen through the printing seam as
// "~~ share <text>", and its display is a plain phone's 1080 x 1920 pixels.
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(action);
            else action();
        }
    }

    public static class AppInfo
    {
        public static string VersionString => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).ToString();
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", "~~ share " + request.Text);
            return Task.CompletedTask;
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920);
    }
}
