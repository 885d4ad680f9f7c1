/*
 * Shows a modal waiting screen that asks, through MessagingCenter, for a long-running task to
 * start each time it appears, and ends the wait when its view model raises GoHome. That handler
 * stops the task, pops the modal, clears the payment and waiting flags and replaces the app's main
 * page with a fresh MainPage.
 */
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.ViewModels;
using AppClient.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingPage : ContentPage
    {
        private WaitingPageViewModel _viewModel;
        public WaitingPage()
        {
            InitializeComponent();
            // One instance serves as both binding context and subscriber, so the later unsubscribe
            // targets what the XAML is bound to.
            BindingContext = this._viewModel = new WaitingPageViewModel();
            On<iOS>().SetUseSafeArea(true);
            _viewModel.GoHome += _viewModel_GoHome;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Sent from a background task so appearing isn't held up, and every appearance sends
            // another start message.
            Task.Run(() =>
            {
                var message = new StartLongRunningTaskMessage() { Time = 30 };
                MessagingCenter.Send(message, "StartLongRunningTaskMessage");
            });
        }
        private async void _viewModel_GoHome(object sender, EventArgs e)
        {
            // The wait is over: this page's countdown no longer answers ticks of a later one.
            MessagingCenter.Unsubscribe<TickedMessage>(_viewModel, "TickedMessage");
            Device.BeginInvokeOnMainThread(() =>
            {
                var message = new StopLongRunningTaskMessage();
                MessagingCenter.Send(message, "StopLongRunningTaskMessage");
            });
            Settings.Relaunch = 6;
            await Navigation.PopModalAsync();
            // Reached only once the pop completes, so if it throws, both flags stay set.
            Settings.IsInPaymentProcess = false;
            Settings.IsWaiting = false;
            Xamarin.Forms.Application.Current.MainPage = new MainPage();
        }
    }
}
