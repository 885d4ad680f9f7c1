/*
 * Drives the waiting page while an order looks for a washer. Construction sets Settings.IsWaiting
 * and subscribes to TickedMessage, whose text is an integer from the long-running countdown. Each
 * tick updates the Timer label, and a tick of 0 ends a block. While Settings.Relaunch is above
 * zero, an expired block restarts the countdown, annuls the current order and sends Resend so the
 * review view model creates the order again. At zero, the order is annulled, request data is
 * cleared, and the user is sent home with a no-washers popup. CancelRequest annuls the order after
 * the user confirms.
 */
using System;
using System.Windows.Input;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Services;
using AppClient.Views;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class WaitingPageViewModel : BaseViewModel
    {
        public ICommand CancelOrderRequestCommand { get; set; }

        private readonly WashRequestService _washRequestService;

        public WaitingPageViewModel()
        {
            CancelOrderRequestCommand = new Command(CancelRequest);
            Settings.IsWaiting = true;
            _washRequestService = new WashRequestService();
            MessagingCenter.Subscribe<TickedMessage>(this, "TickedMessage", async (sender) => {
                            
                // Once IsWaiting is false, for example after a cancel or the final expiry, ticks
                // are ignored even though the subscription stays registered.
                if (Settings.IsWaiting)
                {
                    if (sender != null)
                    {
                        if (string.IsNullOrWhiteSpace(sender.Message)) return;
                        try
                        {
                            int TotalSec;
                            // Text that is not an integer makes the parse throw. The exception is
                            // reported to Crashes and the label is not updated.
                            TotalSec = int.Parse(sender.Message);
                            // Relaunch counts the remaining relaunches. Starting from 6, expiries
                            // take it down to 0 after six relaunches, and the next expiry annuls
                            // the order for good.
                            if (TotalSec == 0 && Settings.Relaunch > 0)
                            {

                                // The running countdown is stopped before a new one is started
                                // with Time 30.
                                TimerStop();
                                Settings.Relaunch -= 1;
                                MessagingCenter.Send(new StartLongRunningTaskMessage{Time = 30}, "StartLongRunningTaskMessage");
                                ToastDialogsHelper.ShowToast($"Relanzando Orden, buscando disponibilidad en siguiente bloque.");
                                // The old order is annulled before Resend is sent, so the review
                                // view model creates the new order only after the annul has
                                // completed.
                                await _washRequestService.AnnulOrderRequest();
                                PushNotificationHelper.RemoveAllNotification();
                                MessagingCenter.Send(new Resend(), "Resend"); 

                            }
                            else if (TotalSec == 0 && Settings.Relaunch == 0)
                            {
                                // When the last block ends, the order is annulled and the counter
                                // is restored to 6 for the next order.
                                TimerStop();
                                await _washRequestService.AnnulOrderRequest();
                                Settings.Relaunch = 6;
                                ToastDialogsHelper.ShowToast($"Orden Cancelada");
                                Settings.ClearRequestData();
                                Settings.IsWaiting = false;
                                Settings.IsInPaymentProcess = false;
                                // GoHome is raised before the popup is pushed.
                                GoHome?.Invoke(this,EventArgs.Empty);
                                await PopupNavigation.Instance.PushAsync(new NoWashersFoundPopupPage(), true);
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The label shows 30 minus the tick value; for example, a tick of
                                // 12 shows "00:18 min". This also runs after either zero branch,
                                // where it shows "00:30 min".
                                TimeSpan delta = TimeSpan.FromSeconds(30-TotalSec);
                                Timer = $"{delta.Minutes:00}:{delta.Seconds:00}" + " min";
                            });
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                }
            }, null);
            
            
        }

        public void TimerStop()
        {
            MessagingCenter.Send(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");
        }
        
        public event EventHandler GoHome;
        private string _timer { get; set; }
        public string Timer
        {
            get { return _timer; }
            set
            {
                _timer = value;
                OnPropertyChanged(nameof(Timer));
            }
        }
        
        /// <summary>
        /// The order is annulled only if the user confirms. Relaunch is then reset to 6 and
        /// IsWaiting cleared, so a later order starts with a full set of blocks.
        /// </summary>
        public async void CancelRequest()
        {
            var userChoice = await ToastDialogsHelper.ShowConfirmDialog("Cancelar Solicitud", "¿Está seguro de cancelar la solicitud de lavado?");

            if (userChoice)
            {
                var rs = await _washRequestService.AnnulOrderRequest();
                TimerStop();
                Settings.Relaunch = 6;
                Settings.IsWaiting = false;
                ToastDialogsHelper.ShowToast($"Order Cancelada");
                GoHome?.Invoke(this,EventArgs.Empty);
            }
        }
    }
}
