/*
 * Loads the current order by Settings.OrderId, sets the wash end to now plus the order's time_max
 * minutes, and shows a countdown to that end which a one-second timer refreshes. The photos
 * command raises OnLoadPhotos and also sends a loadPhotos message carrying the order id. The
 * washer's name and photo and the washing or finished state are read from Settings on every get,
 * so they do not raise change notifications.
 */
using System;
using System.Timers;
using System.Windows.Input;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    /// <summary>
    /// The washing (9) or wash-done (10) popup: the washer, the car, and when the wash should end
    /// (from when the popup opened plus the order's longest time), counted down every second.
    /// </summary>
    public class DetailPopupPageViewModel : BaseViewModel
    {
        public event EventHandler OnLoadPhotos;
        public ICommand OnPhotosClickedCommand { get; }
        /// <summary>
        /// Started only after the order has loaded, so no tick runs before the end time is known.
        /// </summary>
        public Timer timer1 = new Timer(1000);

        string _pagetitle, _endtime, _remaintime;
        OrderModel _order;
        DateTime _end;
        public string pagetitle { get => _pagetitle; set { _pagetitle = value; OnPropertyChanged(); } }
        public string endtime { get => _endtime; set { _endtime = value; OnPropertyChanged(); } }
        public string remaintime { get => _remaintime; set { _remaintime = value; OnPropertyChanged(); } }
        public OrderModel order { get => _order; set { _order = value; OnPropertyChanged(); } }
        public bool Inprocess => Settings.CurrentWashStatus == (int)WashStatusEnum.WasherWashing;
        /// <summary>
        /// Every status above WasherWashing counts as finished.
        /// </summary>
        public bool isfinished => Settings.CurrentWashStatus > (int)WashStatusEnum.WasherWashing;
        public string WasherPhoto => Settings.WasherUrlPicture;
        public string washer_name => Settings.WasherFullName;

        public DetailPopupPageViewModel()
        {
            pagetitle = Inprocess ? "Lavando" : "Lavado terminado";
            OnPhotosClickedCommand = new Command(() =>
            {
                OnLoadPhotos?.Invoke(this, EventArgs.Empty);
                MessagingCenter.Send(new MyServicePhotosMsg { Value = Settings.OrderId }, "loadPhotos");
            });
            // System.Timers raises Elapsed on a pool thread, so the update of the bound remaintime
            // is posted to the main thread.
            timer1.Elapsed += (s, e) => Device.BeginInvokeOnMainThread(ShowRemaining);
            LoadOrder();
        }

        async void LoadOrder()
        {
            try
            {
                order = await new ServiceContext<OrderModel>().Get(ServiceUrls.GetOrderinfo(Settings.OrderId));
                // The end is counted from when the order arrives, not from a time stored on the
                // order: time_max 45 loaded at 10:00 gives 10:45.
                _end = DateTime.Now.AddMinutes(order.time_max);
                endtime = _end.ToString("HH:mm") + " hrs";
                ShowRemaining();
                timer1.Start();
            }
            catch (Exception ex)
            {
                // A failed load is only reported; endtime stays empty and the countdown never
                // starts.
                Crashes.TrackError(ex);
            }
        }

        void ShowRemaining()
        {
            var left = _end - DateTime.Now;
            // Clamped at zero so an overdue wash shows 00:00:00 rather than a negative span; 65
            // minutes left shows 01:05:00.
            remaintime = (left > TimeSpan.Zero ? left : TimeSpan.Zero).ToString(@"hh\:mm\:ss");
        }
    }
}
