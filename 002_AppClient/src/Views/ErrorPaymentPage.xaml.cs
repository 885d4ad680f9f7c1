/*
 * Resets the payment state whenever this page appears by clearing the Settings flags, annulling
 * the order request, re-enabling the main page gesture and broadcasting a stop message; the button
 * then opens the review page.
 */
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPaymentPage : ContentPage
    {
        public readonly WashRequestService washRequestService;
        public ErrorPaymentPage()
        {
            InitializeComponent();

            washRequestService = new WashRequestService();
            App.Logger.LogEvent("PaymentError");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Both flags are cleared before the annul call.
            Settings.IsInPaymentProcess = false;
            Settings.IsWaiting = false;
            // Annul working request.
            washRequestService.AnnulOrderRequest();

            // Enabled navigation gesture..
            (Application.Current.MainPage as MainPage).IsGestureEnabled = true;

            // The type name serves as the message key, so subscribers must use the same type and
            // string.
            MessagingCenter.Send(new StopLongRunningTaskMessage(), nameof(StopLongRunningTaskMessage));
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Pushed rather than replaced, so this page stays on the stack beneath the review
            // page.
            await Navigation.PushAsync(new ServiceReviewPage());
        }
    }
}
