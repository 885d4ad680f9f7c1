/*
 * Page that logs a PaymentCancelled event once when built and, on appearing, clears the payment
 * and waiting flags, annuls the order request and broadcasts a stop message.
 */
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentCancelledPage : ContentPage
    {
        public readonly WashRequestService washRequestService;
        public PaymentCancelledPage()
        {
            InitializeComponent();

            washRequestService = new WashRequestService();

            App.Logger.LogEvent("PaymentCancelled");

        }

        /// <summary>
        /// Unlike the constructor's single log call, these reset steps repeat every time the page
        /// is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Settings.IsInPaymentProcess = false;
            Settings.IsWaiting = false;
            washRequestService.AnnulOrderRequest();
            // Only subscribers registered under this exact string key receive the message.
            MessagingCenter.Send(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");
        }
    }
}
