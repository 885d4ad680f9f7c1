// Stand-in for Plugin.MediaManager.Forms, 0.4 API (not served here): VideoView has no renderer;
// setting its Source plays it through CrossMediaManager (as the real view's renderer does), and
// FormsHost draws it through ScreenLines() as "video <source> <status>".
using System.Collections.Generic;
using Plugin.MediaManager;
using Xamarin.Forms;

namespace Plugin.MediaManager.Forms
{
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoView), null,
                propertyChanged: (b, o, n) => CrossMediaManager.Current.Play((string)n));

        public static readonly BindableProperty AspectModeProperty =
            BindableProperty.Create(nameof(AspectMode), typeof(Aspect), typeof(VideoView), Aspect.AspectFit);

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect AspectMode
        {
            get { return (Aspect)GetValue(AspectModeProperty); }
            set { SetValue(AspectModeProperty, value); }
        }

        public IEnumerable<string> ScreenLines()
        {
            yield return "video " + Source + " " + CrossMediaManager.Current.Status.ToString().ToLowerInvariant();
        }
    }
}
