using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xam.Plugin.WebView.Abstractions.Delegates;
using AppClient.ViewModels;
using System.Net;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        WebpayViewModel _viewModel;
        
        public WebViewPage(string url)
        {
            InitializeComponent();
            // Encoding first turns a raw 0x1C control character into "%1C" so it can be stripped
            // as text; decoding then restores every other character as it was.
            string decodedUrl = WebUtility.UrlEncode(url).Replace("%1C","");
            decodedUrl = WebUtility.UrlDecode(decodedUrl);
            // UriBuilder adds an http scheme when the cleaned address has none, so a bare host
            // still loads.
            UriBuilder builder = new UriBuilder(decodedUrl);

            Console.WriteLine("URL:" + Helpers.Settings.FirestorePaymentUrl);
            BindingContext = _viewModel = new WebpayViewModel(builder.Uri.AbsoluteUri);

            On<iOS>().SetUseSafeArea(true);
        }

        void webviewNavigating(object sender, WebNavigatingEventArgs e) {
            labelLoading.IsVisible = true;
            activityIndicatorLoading.IsVisible = true;

        }
        void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            labelLoading.IsVisible = false;
            activityIndicatorLoading.IsVisible = false;

        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the user cannot leave the payment
        /// page mid-transaction.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
