/*
 * Shows the page reached after a payment and binds a view model that checks the payment once, when
 * the page is built. Each time the page appears, it resets the payment-state settings, clears the
 * stored request data, re-enables the menu gesture and broadcasts a stop message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using AppClient.ViewModels;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Models;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessfullPaymentPage : ContentPage
    {
        SuccessfullyPayedViewModel _viewModel;
        /// <summary>
        /// Is null when the app's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Xamarin.Forms.Application.Current.MainPage as MainPage;

        public SuccessfullPaymentPage()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            BindingContext = _viewModel = new SuccessfullyPayedViewModel() { };

            // Runs once per page instance, not on every appearance.
            _viewModel.CheckPayment();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Settings.IsInPaymentProcess = false;
            Settings.IsWaiting = false;
            (Xamarin.Forms.Application.Current.MainPage as MainPage).IsGestureEnabled = true;
            Settings.ClearRequestData();

            // Subscribers must listen with the same message type and key string.
            MessagingCenter.Send(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await RootPage.NavigateFromMenu((int)MenuType.StartRequest);
        }
    }
}
