/*
 * Holds the address shown for a Webpay payment and a title that counts down. Building it clears
 * pending push notifications, sets the address and subscribes to TickedMessage. Each message
 * carries a number of seconds, which becomes an "mm:ss" suffix on the title.
 */
using System;
using System.Runtime.CompilerServices;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Models;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class WebpayViewModel : BaseViewModel
    {
        public string URI { get => _uri; set { _uri = value; OnPropertyChanged("URI"); } }

        /// <summary>
        /// A default address that the constructor always replaces.
        /// </summary>
        private string _uri { get; set; } = "https://www.carcare.example";

        string _title;
        public string Title { get => _title; set { _title = value; OnPropertyChanged("Title"); } }

        public WebpayViewModel(string uri)
        {
            Console.WriteLine("URI:" + uri + ":");
            PushNotificationHelper.RemoveAllNotification();
            URI = uri;

            MessagingCenter.Subscribe<TickedMessage>(this, nameof(TickedMessage), (sender) =>
            {
                if (sender != null && !string.IsNullOrWhiteSpace(sender.Message))
                {
                    try
                    {
                        // Text that is not a number makes int.Parse throw, and the error is only
                        // tracked. The title keeps its previous value.
                        var TotalSec = int.Parse(sender.Message);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            var t = TimeSpan.FromSeconds(TotalSec);

                            // Only the minute and second parts are shown. For example, "125" gives
                            // "Webpay (02:05)", while 3725 seconds also shows "02:05" because the
                            // hour is dropped.
                            Title = "Webpay (" + string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds) + ")";
                        });
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            });
        }


    }
}
