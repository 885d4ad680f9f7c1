// Stand-in for Stormlion.PhotoBrowser (not served here): there is no full-screen gallery, so
// Show() prints "~~ photos <n>: <url>, <url>…" and Close() prints "~~ photos closed" through the
// FormsHost printing seam.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }
    }

    public class PhotoBrowser
    {
        static PhotoBrowser shown;

        public List<Photo> Photos { get; set; } = new List<Photo>();
        public Action<int> ActionButtonPressed { get; set; }
        public bool EnableGrid { get; set; }

        public void Show()
        {
            var photos = Photos ?? new List<Photo>();
            shown = this;
            Print("~~ photos " + photos.Count + ": " + string.Join(", ", photos.Select(p => p.URL)));
        }

        public static void Close()
        {
            if (shown == null)
                return;
            shown = null;
            Print("~~ photos closed");
        }

        static void Print(string line)
        {
            MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", line);
        }
    }
}
