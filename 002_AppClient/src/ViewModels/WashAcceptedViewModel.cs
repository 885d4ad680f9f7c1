/*
 * Backs the screen shown after a washer accepts the order. It exposes the washer's name, position,
 * picture and totals straight from Settings, and runs a countdown label driven by TickedMessage.
 * Construction clears IsWaiting, sets IsInPaymentProcess and hides the loading indicator. When a
 * tick reaches 0, the countdown is stopped and GoToHome is raised. CancelOrder stops the countdown
 * and annuls the stored order if one exists.
 */
using System;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class WashAcceptedViewModel : BaseViewModel
    {
        public event EventHandler GoToHome;
        public readonly WashRequestService _washRequestService;
        /// <summary>
        /// These pass-throughs read Settings each time they are accessed and raise no change
        /// notification.
        /// </summary>
        public string WasherFullName => Settings.WasherFullName;
        public double Washerlat => Settings.Washerlat;
        public double Washerlong => Settings.Washerlong;
        public string PictureUrl => Settings.WasherUrlPicture;

        public string ShowTotals => Settings.ShowTotals;

        public string RangeTotals => Settings.RangeTotal;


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
// stop timer
        private void TimerStop()
        {
            Settings.IsWaiting = false;
            // This countdown is over: a later countdown's ticks are not this page's.
            MessagingCenter.Unsubscribe<TickedMessage>(this, "TickedMessage");
            MessagingCenter.Send(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");
        }

        public WashAcceptedViewModel()
        {
            Timer = "";
            _washRequestService = new WashRequestService();
            Settings.IsWaiting = false;
            Settings.IsInPaymentProcess = true;
            ToastDialogsHelper.Loading(false);
            MessagingCenter.Subscribe<TickedMessage>(this, "TickedMessage", (sender) => {
                if (sender != null)
                {
                    if (string.IsNullOrWhiteSpace(sender.Message)) return;
                    try
                    {
                        int TotalSec;
                        // Text that is not an integer throws here, and the exception is reported
                        // to Crashes.
                        TotalSec = int.Parse(sender.Message);
                        if (TotalSec == 0)
                        {
                            // TimerStop unsubscribes this handler, so no further ticks arrive. The
                            // current tick still reaches the label update below and shows 00:00.
                            TimerStop();
                            GoToHome?.Invoke(this,EventArgs.Empty);
                        }
                        
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The tick value is shown as is; for example, 125 becomes "02:05".
                            TimeSpan delta = TimeSpan.FromSeconds(TotalSec);
                            Timer = $"{delta.Minutes:00}:{delta.Seconds:00}";
                        });
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }, null);
            
            
        }

        public void StopTimer()
        {
            Settings.IsWaiting = false;
            TimerStop();
        }

        public async Task CancelOrder()
        {
            // Notifications are removed and the countdown stopped first. The annul call is made
            // only when an order id is stored.
            PushNotificationHelper.RemoveAllNotification();
            StopTimer();
            if (!string.IsNullOrWhiteSpace(Settings.OrderId))
            {
                await _washRequestService.AnnulOrderRequest();
            }
        }
    }
}
