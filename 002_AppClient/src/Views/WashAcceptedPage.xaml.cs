/*
 * Drives the screen shown after a wash request is accepted, where the user pays, cancels or
 * reschedules. When the page appears, it relabels the pay button for non-card payment and restarts
 * a long-running background task through MessagingCenter, marking the app as in the payment
 * process. Card payment opens a web view modally, while cash payment confirms through the service,
 * clears all modals and replaces the root page's detail. Cancel and reschedule call the view
 * model's CancelOrder, and cancel, reschedule and GoToHome clear IsInPaymentProcess before
 * leaving.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Services;
using AppClient.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WashAcceptedPage : ContentPage
    {
        private WashAcceptedViewModel _viewModel;
        
        public WashAcceptedPage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            // The view model is kept in a field so the button handlers can reach StopTimer and
            // CancelOrder on the same instance the bindings use.
            BindingContext = _viewModel = new WashAcceptedViewModel();
            _viewModel.GoToHome += _viewModel_GoToHome;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!Settings.IsCardPaymentMethodSelected)
            {
                PayButton.Text = "Confirmar";
            }

            ToastDialogsHelper.Loading(false);

            
            // Runs off the UI thread: the stop message is sent and the flags are switched before
            // the 50 ms delay, so the start message always follows the stop.
            Task.Run(async () =>
            {
                var stop = new StopLongRunningTaskMessage();
                MessagingCenter.Send(stop, "StopLongRunningTaskMessage");
                Settings.IsWaiting = false;
                Settings.IsInPaymentProcess = true;

                await Task.Delay(50);
                
                Settings.Relaunch = 6;
                var start = new StartLongRunningTaskMessage()
                {
                    Time = 600,
                };
                MessagingCenter.Send(start, "StartLongRunningTaskMessage");
            });
            
        }

        /// <summary>
        /// Raised by the view model; it leaves the payment process and resets the whole app to a
        /// fresh MainPage.
        /// </summary>
        private void _viewModel_GoToHome(object sender, EventArgs e)
        {
            Settings.IsInPaymentProcess = false;
            Application.Current.MainPage = new MainPage();
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Stops the view model's timer before either payment path runs.
            _viewModel.StopTimer();
            if (Settings.IsCardPaymentMethodSelected)
            {
                await Navigation.PushModalAsync(new WebViewPage(Settings.FirestorePaymentUrl));
            }
            else
            {
                var washService = new WashRequestService();
                await washService.ConfirmCashPayment();
                await PopModals();

                // Relies on the root page being a MainPage so its Detail can be replaced.
                MainPage mp = Application.Current.MainPage as MainPage;

                mp.Detail = new NavigationPage(new SuccessfullPaymentPage())
                {
                    BarBackgroundColor = Color.FromHex("#2d2d2d")
                };



            }
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
            {
                // CancelOrder is started without being awaited, so navigation continues without
                // waiting for the cancellation to finish.
                Task.Run(_viewModel.CancelOrder).ConfigureAwait(false);
                Settings.IsInPaymentProcess = false;
                // Pops a modal only when one is present.
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }

                Application.Current.MainPage = new MainPage();
            });
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            var eventName = "ReSchedule";

            // The event records the order, the client, the wash time and the local time of the
            // reschedule.
            var properties = new Dictionary<string, string>
            {
                { "OrderId", Settings.OrderId },
                { "ClientId", Settings.ClientId },
                { "WashTime", Settings.WashTime.ToString() },
                { "Time", DateTime.Now.ToString()}
            };
            Analytics.TrackEvent(eventName, properties);

            // IsReSchedule is set before CancelOrder, so the cancellation runs with the flag
            // already on.
            Settings.IsReSchedule = true;
            await _viewModel.CancelOrder();
            Settings.IsInPaymentProcess = false;

            await NavigationHelper.PopModals();

            await NavigationHelper.PushPage(new ScheduleWasherPage(), true);
        }

        /// <summary>
        /// Pops modals one at a time from the application's root page, not from this page, until
        /// none remain; with an empty stack it does nothing.
        /// </summary>
        async Task PopModals()
        {
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
        }
    }
}
