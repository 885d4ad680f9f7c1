/*
 * Loads a web address whenever Source is set, using plain HTTP GET instead of a browser. It
 * follows up to ten redirects by hand and raises Navigating on the main thread before each
 * request. Navigated is raised once at the end, with Success only if the final response had a
 * success status. The final body is reduced to text by stripping tags, collapsing white space and
 * decoding entities. ScreenLines reports that text with the last address. An exception ends the
 * loop, and its message replaces the text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;

namespace AppClient.Controls
{
    /// <summary>
    /// The payment page's web view. With no browser renderer here, it fetches its Source itself,
    /// following redirects one by one: Navigating before each address, Navigated on the last one;
    /// the page's text is what ScreenLines shows.
    /// </summary>
    public class CustomWebView : View
    {
        /// <summary>
        /// Shared by all instances. Automatic redirects are off so that the loop can raise
        /// Navigating for each hop.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(CustomWebView), null,
            propertyChanged: (b, o, n) => ((CustomWebView)b).Load((string)n));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event EventHandler<DecisionHandlerDelegate> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        public string Url { get; private set; }
        string _text = "";

        public IEnumerable<string> ScreenLines()
        {
            yield return "web " + Url + ": " + _text;
        }

        async void Load(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            var result = WebNavigationResult.Failure;
            try
            {
                // After ten redirects the loop stops with the result still Failure, and the text
                // left from the previous load is kept.
                for (int hops = 0; url != null && hops < 10; hops++)
                {
                    Url = url;
                    OnMain(() => Navigating?.Invoke(this, new DecisionHandlerDelegate(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = Url }, Url)));
                    using (var response = await client.GetAsync(url))
                    {
                        var next = response.Headers.Location;
                        if ((int)response.StatusCode / 100 == 3 && next != null)
                        {
                            url = new Uri(new Uri(url), next).AbsoluteUri;
                            continue;
                        }
                        var html = await response.Content.ReadAsStringAsync();
                        // For example, <p>a&amp;b</p> becomes a&b: tags turn into spaces, runs of
                        // white space shrink to one space, and the ends are trimmed.
                        _text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ")).Trim();
                        result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                        url = null;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception also leaves the result as Failure; Navigated still fires below.
                _text = e.Message;
            }
            OnMain(() => Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = Url }, Url, result)));
        }

        static void OnMain(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
