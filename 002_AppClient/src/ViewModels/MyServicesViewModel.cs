/*
 * Loads the client's wash services as a past list and an upcoming list, and shows the photos of a
 * chosen service. LoadMyServices requests page PAGE with the device's UTC offset, fills each
 * service's washer name and picture with one UserInfo call per service, sets its status flags and
 * adds each list sorted by wash_time, newest first. The photos command loads the selected
 * service's images through a MyServicePhotosViewModel and opens them in a PhotoBrowser.
 */
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using AppClient.Views;
using Microsoft.AppCenter.Crashes;
using Stormlion.PhotoBrowser;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class MyServicesViewModel : BaseViewModel
    {
        private ObservableRangeCollection<MyServicesModel> _serviceList;
        private ObservableRangeCollection<MyServicesModel> _nextServiceList;
        private readonly UserService _userService;

        public ObservableRangeCollection<MyServicesModel> ServiceList
        {
            get { return _serviceList; }
            set { _serviceList = value; OnPropertyChanged("ServiceList"); }
        }

        public ObservableRangeCollection<MyServicesModel> NextServiceList
        {
            get { return _nextServiceList; }
            set { _nextServiceList = value; OnPropertyChanged("NextServiceList"); }
        }

        public MyServicesModel _myServiceSelected { get; set; }
        public MyServicesModel MyServiceSelected
        {
            get { return _myServiceSelected; }
            set { _myServiceSelected = value; OnPropertyChanged("MyServiceSelected"); }
        }


        public ICommand OnPhotosClickedCommand { get; set; }
        public event EventHandler OnLoadPhotos;

        /// <summary>
        /// Page number sent with each request; nothing here changes it from 1.
        /// </summary>
        public int PAGE = 1;
        public MyServicesViewModel()
        {
            _userService = new UserService();
            ServiceList = new ObservableRangeCollection<MyServicesModel>();
            NextServiceList = new ObservableRangeCollection<MyServicesModel>();
            OnPhotosClickedCommand = new Command(() => OnLoadImagesClicked());

            // The returned task is not awaited; failures are caught and reported inside
            // LoadMyServices.
            Device.BeginInvokeOnMainThread(() => LoadMyServices());
        }

        public async Task LoadMyServices()
        {
            // Guards against overlapping loads; a load that started clears the flag in finally.
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                var ress = await _userService.MyServices<MyServicesModel>(Settings.ClientId, PAGE, GetTimezoneOffSet());

                // Both lists are cleared only after the request returns, so an unsuccessful result
                // leaves both empty.
                ServiceList.Clear();
                NextServiceList.Clear();

                if (ress.success)
                {
                    foreach (var service in ress.data.items)
                    {
                        // Washer details are fetched one service at a time, so a load makes one
                        // extra request per item.
                        var user = await _userService.UserInfo(service.washerId);
                        // A washer with no name shows "Sin nombre".
                        service.washername = !string.IsNullOrEmpty(user.name) ? user.name + " " + user.lastname : "Sin nombre";
                        service.washerpicture = !string.IsNullOrEmpty(user.picture) ? user.picture : "lavador.png";

                        // In the past list, a finished service gets isbefore and isfinished both
                        // true; any other status gets both false.
                        if (service.status == (int)WashStatusEnum.WasherFinished)
                        {
                            service.isbefore = true;
                            service.isfinished = true;
                        }
                        else
                        {
                            service.isbefore = false;
                            service.isfinished = false;
                        }
                    }

                    // The whole sorted list is added in one range with an Add notification, after
                    // every washer name and flag is set.
                    ServiceList.AddRange(ress.data.items.OrderByDescending(o => o.wash_time), NotifyCollectionChangedAction.Add);

                    foreach (var service in ress.data.nextitems)
                    {
                        var user = await _userService.UserInfo(service.washerId);
                        service.washername = !string.IsNullOrEmpty(user.name) ? user.name + " " + user.lastname : "Sin nombre";
                        service.washerpicture = !string.IsNullOrEmpty(user.picture) ? user.picture : "lavador.png";

                        // Upcoming services get the flags the other way round: finished gives
                        // isbefore false and isfinished true, anything else isbefore true and
                        // isfinished false.
                        if (service.status == (int)WashStatusEnum.WasherFinished)
                        {
                            service.isbefore = false;
                            service.isfinished = true;
                        }
                        else
                        {
                            service.isbefore = true;
                            service.isfinished = false;
                        }
                    }
                    NextServiceList.AddRange(ress.data.nextitems.OrderByDescending(o => o.wash_time), NotifyCollectionChangedAction.Add);
                }
                IsBusy = false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void OnLoadImagesClicked()
        {
            // Does nothing until a service is selected; the loading indicator shows only while the
            // photos are fetched.
            if (MyServiceSelected == null) return;
            var vm = new MyServicePhotosViewModel();
            AppClient.Helpers.ToastDialogsHelper.Loading(true);
            await vm.LoadMyServicePhotos(MyServiceSelected._id);
            AppClient.Helpers.ToastDialogsHelper.Loading(false);
            var browser = new PhotoBrowser
            {
                Photos = vm.ServicePhotos.ToList(),
                ActionButtonPressed = (index) => PhotoBrowser.Close(),
                EnableGrid = true
            };

            browser.Show();
        }

        /// <summary>
        /// Returns the local offset from UTC in whole hours, truncated toward zero: UTC-3 gives -3,
        /// and UTC+5:30 gives 5 because TotalHours 5.5 is cast to int.
        /// </summary>
        private int GetTimezoneOffSet()
        {
            var timeZone = TimeZone.CurrentTimeZone;

            return (int)timeZone.GetUtcOffset(DateTime.Now).TotalHours;
        }
    }
}
