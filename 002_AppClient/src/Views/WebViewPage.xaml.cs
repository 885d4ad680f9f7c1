/*
 * Shows a web payment page and, when the payment flow ends, swaps in a result page. The
 * constructor cleans the passed address and gives it to WebpayViewModel as the binding context.
 * The navigation handlers show a loading label and spinner while a page loads. When loading ends
 * on an address ending in success, failure or cancel, the modals are popped and the main page's
 * detail becomes the matching result page.
 */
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
            // Encoding first makes that character appear as %1C so Replace can strip it, then
            // decoding restores the rest; UriBuilder adds an http scheme if none is given.
            string decodedUrl = WebUtility.UrlEncode(url).Replace("%1C","");
            decodedUrl = WebUtility.UrlDecode(decodedUrl);
            UriBuilder builder = new UriBuilder(decodedUrl);

            Console.WriteLine("URL:" + Helpers.Settings.FirestorePaymentUrl);
            BindingContext = _viewModel = new WebpayViewModel(builder.Uri.AbsoluteUri);

            On<iOS>().SetUseSafeArea(true);
        }

        void webviewNavigating(object sender, WebNavigatingEventArgs e) {
            labelLoading.IsVisible = true;
            activityIndicatorLoading.IsVisible = true;

        }
        async void webviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            labelLoading.IsVisible = false;
            activityIndicatorLoading.IsVisible = false;

            // The payment page ends on its success, failure or cancel address; that result's page
            // takes the place of the payment.
            var end = e.Url.Substring(e.Url.LastIndexOf('/') + 1);
            Xamarin.Forms.Page result = end == "success" ? new SuccessfullPaymentPage() : end == "failure" ? new ErrorPaymentPage() : end == "cancel" ? (Xamarin.Forms.Page)new PaymentCancelledPage() : null;
            if (result == null)
                return;
            await Helpers.NavigationHelper.PopModals();
            (Xamarin.Forms.Application.Current.MainPage as MainPage).Detail = new Xamarin.Forms.NavigationPage(result) { BarBackgroundColor = Color.FromHex("#2d2d2d") };
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back button, so it never closes this page.
            return true;
        }
    }
}
