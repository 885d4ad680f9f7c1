/*
 * Hosts a plugin web view bound to WebpayViewModel, either at a fixed site address or at a passed
 * address cleaned the same way as on the payment page. A loading label shows while a navigation
 * runs and hides when it completes.
 */
using System;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using AppClient.ViewModels;
using System.Net;


namespace AppClient.Views
{
    public partial class WebViewiOS : ContentPage
    {
         WebpayViewModel _viewModel;

         public WebViewiOS(){

            InitializeComponent();
            string url = "https://www.carcare.example";
            UriBuilder builder = new UriBuilder(url);

            BindingContext = _viewModel = new WebpayViewModel(builder.Uri.AbsoluteUri);

            On<iOS>().SetUseSafeArea(true);
        }

        public WebViewiOS(string url)
        {
            // Encode, strip %1C, then decode, so that one character is removed before UriBuilder
            // normalizes the address.
            string decodedUrl = WebUtility.UrlEncode(url).Replace("%1C","");
            decodedUrl = WebUtility.UrlDecode(decodedUrl);
            UriBuilder builder = new UriBuilder(decodedUrl);
            InitializeComponent();

            BindingContext = _viewModel = new WebpayViewModel(builder.Uri.AbsoluteUri);

            On<iOS>().SetUseSafeArea(true);
        }

        private void FormsWebView_OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
            // The label change is queued onto the main thread, so it runs on the UI thread
            // whichever thread raises the plugin event.
            Device.BeginInvokeOnMainThread(() => labelLoading.IsVisible=true);
        }

        private void FormsWebView_OnNavigationCompleted(object sender, EventArgs e)
        {
           Device.BeginInvokeOnMainThread(() => labelLoading.IsVisible=false);
        }
    }
}
