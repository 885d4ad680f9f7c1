/*
 * Drives the main wash-request screen. It mirrors the current order status through visibility
 * flags and texts, lists the primary services for the selected car's category, and records the
 * chosen service in Settings. The constructor starts a background fetch of the next service and
 * subscribes to messages for order pushes, car and address selection, iOS resume and finished
 * ratings. It then applies the stored status, checks working hours and loads services when a car
 * is known. Much state is shared through the static Settings: selection writes ServiceId, the name
 * and prices there, and status handling reads CurrentWashStatus and the washer details.
 */
using System;
using FFImageLoading.Forms;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Services;
using AppClient.Models;
using Xamarin.Forms;
using System.Net.Http;
using AppClient.Resources;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json.Linq;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Stormlion.PhotoBrowser;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace AppClient.ViewModels
{
    public class WashRequestViewModel : BaseViewModel
    {
       
        private MyServicesModel _nextEvent;
        public MyServicesModel NextEvent
        {
            get { return _nextEvent; }
            set {
                _nextEvent = value;
                OnPropertyChanged("NextEvent");
            }
        }


        private string _btn_text;
        public string btn_text
        {
            get { return _btn_text; }
            set { _btn_text = value;
                OnPropertyChanged("btn_text");
            }
        }


        private bool _isNotEmpty;
        public bool IsNotEmpty
        {
            get { return _isNotEmpty; }
            set {
                _isNotEmpty = value;
                OnPropertyChanged("IsNotEmpty");
            }
        }

        private bool _showWorkingHours;
        public bool ShowWorkingHours
        {
            get { return _showWorkingHours; }
            set
            {
                _showWorkingHours = value;
                OnPropertyChanged("ShowWorkingHours");
            }
        }
        private string _selectedCarName;
        public string SelectedCarName
        {
            get { return _selectedCarName; }
            set
            {
                _selectedCarName = value;
                OnPropertyChanged("SelectedCarName");
            }
        }

        private string _selectedAddressName;
        public string SelectedAddressName
        {
            get { return _selectedAddressName; }
            set
            {
                _selectedAddressName = value;
                OnPropertyChanged("SelectedAddressName");
            }
        }

        private bool _isInWashingProcess;
        public bool IsInWashingProcess
        {
            get { return _isInWashingProcess; }
            set
            {
                _isInWashingProcess = value;
                OnPropertyChanged("IsInWashingProcess");
            }
        }

        private string _washerName;
        public string WasherName
        {
            get { return _washerName; }
            set {
                _washerName = value;
                OnPropertyChanged("WasherName");
            }
        }

        private bool _isIncoming;
        public bool IsIncoming
        {
            get { return _isIncoming; }
            set { _isIncoming = value;
                OnPropertyChanged("IsIncoming");
            }
        }

        private string _washerPhoto;
        public string WasherPhoto
        {
            get { return _washerPhoto; }
            set
            {
                _washerPhoto = value;
                OnPropertyChanged("WasherPhoto");
            }
        }

        private string _washerFullname;
        public string WasherFullName
        {
            get { return _washerFullname; }
            set
            {
                _washerFullname = value;
                OnPropertyChanged("WasherFullName");
            }
        }
        private string _washingProcess;
        public string WashingProcess
        {
            get { return _washingProcess; }
            set
            {
                _washingProcess = value;
                OnPropertyChanged("WashingProcess");
            }
        }
        private string _nowWashername;
        public string nowWashername
        {
            get { return _nowWashername; }
            set
            {
                _nowWashername = value;
                OnPropertyChanged("nowWashername");
            }
        }

        private bool _showTitle;
        public bool ShowTitle
        {
            get { return _showTitle; }
            set { 
                _showTitle = value;
                OnPropertyChanged("ShowTitle");
            }
        }

        private bool _showWashNow;
        public bool ShowWashNow
        {
            get { return _showWashNow; }
            set { 
                _showWashNow = value;
                OnPropertyChanged("ShowWashNow");
            }
        }

        private DateTime _serverTime;
        public DateTime ServerDate
        {
            get { return _serverTime; }
            set { 
                _serverTime = value;
                OnPropertyChanged("ServerDate"); }
        }

        private bool _isFinished;
        public bool IsFinished
        {
            get { return _isFinished; }
            set
            {
                _isFinished = value;
                OnPropertyChanged("IsFinished"); }
        }

        public ICommand ServiceStateChangedCommand { get; set; }
        private readonly UserService _userService;

        private ObservableRangeCollection<CategoryServicePrice> _serviceList;
        public ObservableRangeCollection<CategoryServicePrice> ServiceList
        {
            get { return _serviceList; }
            set
            {
                _serviceList = value;
                OnPropertyChanged();
            }
        }
        private readonly WashServices _washService;
        private readonly WasherService _washerService;

        public string TimeMin { get; set; }
        public string TimeMax { get; set; }

        /// <summary>
        /// This private auto-property is the backing store for ServiceSelected.
        /// </summary>
        private CategoryServicePrice _serviceSelected { get; set; }
        public CategoryServicePrice ServiceSelected
        {
            get { return _serviceSelected; }

            set
            {
                _serviceSelected = value;
                // SaveSelected runs before the change notification, so Settings already holds the
                // new choice when bindings react. Assigning null leaves Settings untouched.
                if (_serviceSelected != null)
                {
                    SaveSelected();
                }
                OnPropertyChanged("ServiceSelected");
            }
        }

        private bool _selectedService { get; set; }
        public bool IsSelectedService
        {
            get { return _selectedService; }
            set
            {
                _selectedService = value;
                OnPropertyChanged("IsSelectedService");
            }
        }



        public ICommand OnPhotosClickedCommand{ get; set; }
        public event EventHandler OnLoadPhotos;

        public WashRequestViewModel()
        {
            _userService = new UserService();
            _washerService = new WasherService();
            IsNotEmpty = false;
            IsFinished = false;
            nowWashername = Settings.UserName;

            ServiceStateChangedCommand = new Command(OnServiceSelectedCommand);
            OnPhotosClickedCommand = new Command(()=> {
                OnLoadImagesClicked();
            });

            // The fetch is not awaited, so its results arrive whenever the request finishes,
            // possibly after the CheckOrderStatus call below. IsNotEmpty and WasherName can then
            // be replaced by what it sets.
            Task.Run(async () => {
                await GetNextService();
            });

            // Subscriptions are never removed, so each new instance keeps
            // receiving these messages alongside earlier ones.
            MessagingCenter.Subscribe<PushOrderStatusMessage>(
              this, "PushOrderUpdated", (sender) => {
                  ProcessOrderUpdated(sender.Status);
              }
            );

            MessagingCenter.Subscribe<string>(
                this, "CarSelected", (sender) =>
                {
                    // The message payload is ignored; the handler reads the chosen car from
                    // Settings.
                    OnCarSelected();
                }
            );

            MessagingCenter.Subscribe<string>(
                this, "AddressSelected", (sender) =>
                {
                    OnAddressSelected();
                }
            );

            MessagingCenter.Subscribe<string>(
                this, "CheckRunningService", (sender) =>
                {
                    OnResumeiOS();
                }
            );

            MessagingCenter.Subscribe<string>(
                this, "QualificationDone", (sender) => {
                    OnQualificationDone();
                }
            );

            CheckOrderStatus(Settings.CurrentWashStatus);
            CheckHours();
            // ServiceList and _washService must exist before CheckServices, since LoadServices
            // clears the list and calls the wash service. Otherwise that call fails inside its try
            // and is only reported to crash tracking.
            ServiceList = new ObservableRangeCollection<CategoryServicePrice>();
            _washService = new WashServices();
            CheckServices();
        }

        private void OnQualificationDone()
        {
            // The status read here is the one the rating screen reset just before sending the
            // message.
            CheckOrderStatus(Settings.CurrentWashStatus);
        }

        private async void OnResumeiOS()
        {
            await NavigationHelper.CheckAndGotoWasherDetailPage();
        }

        private async void OnLoadImagesClicked()
        {
            // A fresh photos view model per click starts with an empty ServicePhotos, so the
            // browser shows only this order's photos.
            var vm = new MyServicePhotosViewModel();

            ToastDialogsHelper.Loading(true);

            // The load is awaited directly rather than sent as a "loadPhotos" message, so the
            // browser opens only after loading ends. It still opens, with an empty list, when no
            // photos came back.
            await vm.LoadMyServicePhotos(Settings.OrderId);

            ToastDialogsHelper.Loading(false);

            var pb = new PhotoBrowser()
            {
                Photos = vm.ServicePhotos.ToList(),
                ActionButtonPressed = (ctIndex) => {
                    // The pressed index is ignored; any action button just closes the browser.
                    PhotoBrowser.Close();
                },
                EnableGrid = true,
            };
            pb.Show();
        }

        private void OnAddressSelected()
        {
            // The address counts as unset when its text is blank or either coordinate is exactly
            // 0.
            if (string.IsNullOrWhiteSpace(Settings.Direction) ||
                  Settings.Latitude == 0 ||
                  Settings.Longitude == 0)
            {
                SelectedAddressName = "Seleccionar Dirección";
            }
            else { SelectedAddressName = Settings.DirectionName; }
        }

       

        public async Task<UserModel> GetUserInfo()
        {
            var response = await _userService.UserInfo(Settings.ClientId);
            return response;
        }

        public async Task GetNextService()
        {
            try
            {
                // The offset is passed in whole hours, as computed by GetTimezoneOffSet.
                var response = await _userService.GetNextCloserService<MyServicesModel>(
                        Settings.ClientId, 1, GetTimezoneOffSet());

                if (response != null && response.success)
                {
                    if (response.data.items != null && response.data.items.Any())
                    {
                        // Only the first returned item is used as the next event.
                        NextEvent = response.data.items.FirstOrDefault();
                        // Status 5 and above means a washer is assigned, so their name and photo
                        // are fetched.
                        if (NextEvent.status >= 5)
                        {
                            IsNotEmpty = true;
                            Settings.WasherId = NextEvent.washerId;
                            // The washer's name and photo come from a separate request built from
                            // the id just stored in Settings.
                            var apiWasher = ServiceUrls.GetWashergeo(Settings.WasherId);
                            var washerContext = new ServiceContext<WasherModel>();
                            var washerInfo = await washerContext.Get(apiWasher);
                            WasherName = washerInfo.data.name + " " + washerInfo.data.lastname;
                            WasherPhoto = washerInfo.data.picture;
                        }
                    }
                    else
                    {
                        // With no upcoming service, IsNotEmpty is cleared only while the stored
                        // status is below washer-incoming.
                        if (Settings.CurrentWashStatus < (int)WashStatusEnum.WasherIncoming)
                        {
                            IsNotEmpty = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void ProcessOrderUpdated(int status)
        {

            CheckOrderStatus(status);
        }

        /// <summary>
        /// Maps an order status to the screen state. For example, the finished status sets
        /// IsInWashingProcess, IsFinished and the "Calificar" button, while a status below
        /// washer-incoming shows the title instead. A status at or above washer-incoming that
        /// matches no case still gets the shared washer settings but keeps the previous
        /// WashingProcess and btn_text.
        /// </summary>
        public void CheckOrderStatus(int status)
        {
            IsIncoming = false;
            IsFinished = false;
            // IsIncoming and IsFinished are reset first so only their own case leaves them true.
            if (status >= (int)WashStatusEnum.WasherIncoming)
            {
                IsInWashingProcess = true;
                ShowTitle = false;
                IsNotEmpty = false;
                // The washer details shown here come from Settings, not from the washer request in
                // GetNextService.
                WasherPhoto = Settings.WasherUrlPicture;
                WasherFullName = Settings.WasherFullName;
                WasherName = WasherFullName;

                switch (status)
                {
                    case (int)WashStatusEnum.WasherIncoming:
                        IsIncoming = true;
                        WashingProcess = "en camino";
                        btn_text = "Ver";
                        break;
                    case (int)WashStatusEnum.WasherArrive:
                        WashingProcess = "ha llegado";
                        btn_text = "Ver";
                        break;
                    case (int)WashStatusEnum.WasherReady:
                        WashingProcess = "está por comenzar el lavado";
                        btn_text = "Ver";
                        break;
                    case (int)WashStatusEnum.WasherWashing:
                        WashingProcess = "está lavando";
                        btn_text = "Ver";
                        break;
                    case (int)WashStatusEnum.WasherFinished:
                        WashingProcess = "ha terminado";
                        // Only the finished state switches the button to rating.
                        IsFinished = true; btn_text = "Calificar";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                IsNotEmpty = false;
                ShowTitle = true;
                IsInWashingProcess = false;
            }

            
        }


        /// <summary>
        /// Re-applies the stored status, so the screen matches Settings.CurrentWashStatus again.
        /// </summary>
        public void Reset()
        {
            CheckOrderStatus(Settings.CurrentWashStatus);
        }

        void OnServiceSelectedCommand(object service)
        {
            try
            {
                // Null, non-service arguments and a tap on the service already selected are
                // ignored; any exception in this handler is swallowed.
                if (service == null)
                    return;

                if (service is CategoryServicePrice)
                {
                    var sSelected = (CategoryServicePrice)service;
                    if (ServiceSelected != null &&
                        sSelected.Id == ServiceSelected.Id)
                    {
                        return;
                    }
                    // The tapped object is flagged, then the list item with the same Id becomes
                    // the selection, which writes it to Settings. ResetSelecteds then clears the
                    // flag on every other row.
                    sSelected.RadioSelected = true;
                    ServiceSelected = ServiceList.FirstOrDefault(c => c.Id == sSelected.Id);

                    ResetSelecteds();
                }
            }
            catch (Exception)
            {
            }

        }

        private void OnCarSelected()
        {
            // Services are reloaded only when the brand-and-model text changed. ServiceId is
            // cleared first, so the reload finds no stored id and restores no earlier choice.
            if (SelectedCarName != Settings.BrandCar + " " + Settings.ModelCar)
            {
                SelectedCarName = Settings.BrandCar + " " + Settings.ModelCar;
                Settings.ServiceId = null;
                LoadServices();
            }
        }

        private void CheckServices()
        {
            if (string.IsNullOrWhiteSpace(Settings.CarId))
            {
                // Only the car label is set here; it is overwritten below when brand and model are
                // both stored.
                SelectedCarName = "Seleccionar Auto";
            }
            if (string.IsNullOrWhiteSpace(Settings.Direction) ||
                 Settings.Latitude == 0 ||
                 Settings.Longitude == 0)
            {
                SelectedAddressName = "Seleccionar Dirección";
            }
            else { SelectedAddressName = Settings.DirectionName; }

            if (!string.IsNullOrWhiteSpace(Settings.BrandCar) &&
               !string.IsNullOrWhiteSpace(Settings.ModelCar))
            {
                // ServiceId is also cleared on startup, so a previously chosen service is not
                // restored when the screen is created.
                Settings.ServiceId = null;
                SelectedCarName = Settings.BrandCar + " " + Settings.ModelCar;
                
                LoadServices();
            }
        }

        void MockService()
        {
            this.NextEvent = new MyServicesModel()
            {
                address = "Casa 1",
                status = 6,
                time = "90",
                time_max = 90,
                time_min = 60,
                title = "Dodge Charger RT",
                total_pay = "16.990",
                vehicle_title = "Lavado de Camioneta",
                _id = "asdqwe123"
            };
            IsNotEmpty = true;
        }

        int GetTimezoneOffSet()
        {
            // The cast truncates toward zero, so an offset of +5.5 hours gives 5 and -3.5 gives
            // -3.
            var timeZone = TimeZone.CurrentTimeZone;
            var offsetInHours = timeZone.GetUtcOffset(DateTime.Now).TotalHours;
            return (int)offsetInHours;
        }

        async Task GetServerTime()
        {
            MyServiceRequest<UserModel> response = null;
            // A server out of reach counts as no answer, as a failed one does.
            try { response = await _userService.GetTime<UserModel>(); } catch (Exception) { }
            if (response != null && response.success)
            {
                // On success the server's time replaces the device clock for the working-hours
                // check.
                ServerDate = response.time;
            }
            else
            {
                ServerDate = DateTime.UtcNow;
            }
        }

        public async void CheckHours()
        {
            await GetServerTime();
            // Server time (UTC, or the device's UTC clock if the call fails) plus local offset.
            var hourLocal = ServerDate.AddHours(GetTimezoneOffSet());
            // Wash-now is offered from StartHour up to EndHour, plus the first five minutes of
            // EndHour. If EndHour were 20, 20:04 would still show it and 20:05 would not;
            // ShowWorkingHours is always the opposite.
            if (hourLocal.Hour >= (int)KeyValues.StartHour
                && hourLocal.Hour < (int)KeyValues.EndHour)
            {
                ShowWashNow = true;
                ShowWorkingHours = !ShowWashNow;
            }
            else if (hourLocal.Hour == (int)KeyValues.EndHour && hourLocal.Minute < 5)
            {                                               
                ShowWashNow = true;
                ShowWorkingHours = !ShowWashNow;
            }
            else
            {
                ShowWashNow = false;
                ShowWorkingHours = !ShowWashNow;
            }
        }

        public async void LoadServices()
        {
            try
            {
                IsBusy = true;
                // The list is emptied before the request, so it stays empty while loading and
                // after a failed response.
                ServiceList.Clear();
                var serviceHttpResponse = await _washService.GetServicesByCategoryId<ServiceModel>(Settings.CategoryId);


                if (serviceHttpResponse.success)
                {
                    foreach (var itm in serviceHttpResponse.data)
                    {
                        // Only "primary" items become rows. Other items are add-ons: a name
                        // containing "Interior" fills the interior settings and anything else
                        // fills the extra settings, with a later item overwriting an earlier one.
                        if (itm.serviceType == "primary")
                        {
                            ServiceList.Add(new CategoryServicePrice
                            {
                                Id = itm._id,
                                ServiceName = itm.name,
                                price = itm.price,
                                descriptionService = itm.description,
                                serviceId = itm.serviceId,
                                time_max = itm.time_max,
                                time_min = itm.time_min,
                                RadioSelected = itm.serviceId == Settings.ServiceId
                            });
                        }
                        else
                        {
                            if (itm.name.Contains("Interior"))
                            {
                                Settings.InteriorAddPrice = itm.price;
                                Settings.InteriorAddServiceId = itm.serviceId;
                                // The price is divided by 1000 and formatted with three decimals,
                                // so 16990 becomes "$16.990" and 500 becomes "$.500".
                                Settings.InteriorAddPriceStr = "$" + string.Format("{0:#.000}", Convert.ToDecimal(itm.price) / 1000);
                            }
                            else
                            {
                                Settings.ExtraAddPrice = itm.price;
                                Settings.ExtraAddServiceId = itm.serviceId;
                                Settings.ExtraAddPriceStr = "$" + string.Format("{0:#.000}", Convert.ToDecimal(itm.price) / 1000);
                            }
                        }

                    }
                }
                // Rows are reordered by price, highest first, and the list's contents are replaced
                // with that order.
                ServiceList.ReplaceRange(ServiceList
                .Where(c => true)
                .OrderByDescending(s => s.price)
                .Distinct()
                .ToList());

                // Restores the previous choice only when a stored ServiceId exists; the flagged
                // row was matched by serviceId at load time.
                if (!string.IsNullOrWhiteSpace(Settings.ServiceId) && ServiceList.Any())
                {
                    // Assigning the flagged row runs SaveSelected and rewrites the Settings fields
                    // from it. When no row is flagged, FirstOrDefault gives null and Settings is
                    // left as it was.
                    ServiceSelected = ServiceList.FirstOrDefault(s => s.RadioSelected);

                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally { IsBusy = false; }


        }

        /// <summary>
        /// Copies the chosen service's id, name, numeric price and formatted price into Settings,
        /// where later steps of the request read them.
        /// </summary>
        void SaveSelected()
        {
            if (ServiceSelected == null)
            {
                IsSelectedService = ServiceList.Any(s => s.RadioSelected);
                return;
            }

            IsSelectedService = true;
            Settings.ServiceId = ServiceSelected.serviceId;
            Settings.ServiceName = ServiceSelected.ServiceName;
            Settings.PriceNumber = ServiceSelected.price;
            Settings.PriceString = ServiceSelected.formatedPrice;
        }

        public void ResetSelecteds()
        {
            // With no selection, IsSelectedService is recomputed from each row's selected
            // property; otherwise every row but the selected one is unflagged.
            if (ServiceSelected == null)
            {
                IsSelectedService = ServiceList.Any(s => s.selected);
                return;
            }
            ServiceList.Where(c => c.Id != ServiceSelected.Id).ToList().ForEach(cc => cc.RadioSelected = false);
        }

        public async Task<bool> WasherAvailability()
        {
            // The request body is an anonymous object of the form { location: { latitude,
            // longitude } }, taken from the stored address, and a null result counts as
            // unavailable.
            var coordinates = new { latitude = Settings.Latitude, longitude = Settings.Longitude };
            var washerModel = new { location = coordinates };
            var result = await _washerService.WasherAvailability<UserModel>(washerModel);
            return result == null ? false : result.success;
        }


    }
}
