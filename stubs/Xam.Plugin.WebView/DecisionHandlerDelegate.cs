// Stand-in for Xam.Plugin.WebView (not served here): only the navigation-started argument type
// that the app's handler names; the app reads nothing from it. It is a WebNavigatingEventArgs, so
// one web view's Navigating event (EventHandler<DecisionHandlerDelegate>) serves both the
// handlers written for this plugin and those written for Forms' WebNavigatingEventArgs.
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    public class DecisionHandlerDelegate : WebNavigatingEventArgs
    {
        public DecisionHandlerDelegate(WebNavigationEvent navigationEvent, WebViewSource source, string url)
            : base(navigationEvent, source, url)
        {
        }
    }
}
