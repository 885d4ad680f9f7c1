/*
 * Drives the wash-request screen, with a view model as the binding context and static Settings
 * values shared with popups and helpers. Each time the page appears it sends a stop message for
 * long-running work, warns if the profile is incomplete and refreshes the order status. It then
 * loads the user's info, starts a discount countdown when one applies, and fetches the next
 * service. Tap handlers check the chosen service and address in Settings before opening popups.
 * Other handlers navigate according to the current wash status.
 */
using System;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Models;
using AppClient.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WashRequestPage : ContentPage
    {
        public WashRequestViewModel _viewModel;
        /// <summary>
        /// True from construction until the first OnAppearing, so the grid height is read only
        /// once.
        /// </summary>
        private bool firstTime;
        /// <summary>
        /// Fallback height of 110, kept unless rootGrid has a positive HeightRequest.
        /// </summary>
        private double _gridHeight = 110;
        private bool tapped;
        public bool interiorSelected;
        /// <summary>
        /// Absolute end moment of the discount; remainingSecs is derived from it on every read.
        /// </summary>
        private DateTime discountEnd;

        // The discount's time left, counted from when it was set.
        private int remainingSecs
        {
            // If discountEnd is 90.7 seconds ahead, the cast truncates to 90; once the end has
            // passed the negative difference is clamped to 0.
            get { return Math.Max(0, (int)(discountEnd - DateTime.Now).TotalSeconds); }
            // Stores an end time instead of a counter, so late or skipped timer ticks don't make
            // the countdown drift.
            set { discountEnd = DateTime.Now.AddSeconds(value); }
        }

        public WashRequestPage()
        {
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            BindingContext = _viewModel = new WashRequestViewModel();
            ServiceListView.ItemTemplate = new DataTemplate(CreateServiceCell);


            firstTime = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                tapped = false;

                if (firstTime)
                {
                    firstTime = !firstTime;

                    // Xamarin's unset HeightRequest is -1, which keeps the 110 default.
                    _gridHeight = rootGrid.HeightRequest > 0 ? rootGrid.HeightRequest : _gridHeight;
                }

                var longRunningTaskMessage = new StopLongRunningTaskMessage();
                MessagingCenter.Send(longRunningTaskMessage, "StopLongRunningTaskMessage");

                var dataComplete = UserDataHelper.IsUserDataCompleted();

                // The dialog only informs; the rest of the page still loads.
                if (!dataComplete)
                    ToastDialogsHelper.ShowDialog("Datos personales obligatorios", "Para poder realizar el servicio, necesitamos que completes tus datos en Mi Perfil.");


                _viewModel.CheckOrderStatus(Settings.CurrentWashStatus);

                var userInfo = await _viewModel.GetUserInfo();
                // A null or empty picture is stored as an empty string.
                Settings.UserPhoto = string.IsNullOrEmpty(userInfo.picture) ? "" : userInfo.picture;

                if (userInfo.remainingDiscountMins > 0)
                {
                    Settings.DiscountRate = userInfo.discountRate;
                    StackLayout mydiscountLayout = (StackLayout)FindByName("DiscountLayout");
                    arrowbtn.IsVisible = true;
                    mydiscountLayout.IsVisible = true;
                    // Minutes become seconds, e.g. 90 minutes sets the end 5400 seconds from now.
                    remainingSecs = userInfo.remainingDiscountMins * 60;
                    // CounterDown runs every 500 ms for as long as it returns true.
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), CounterDown);
                }


                await _viewModel.GetNextService();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the discount's days, hours and minutes left; once it runs out the layout hides and
        /// the timer stops.
        /// </summary>
        private bool CounterDown()
        {
            // For 5400 seconds this shows days "00", hours "01" and minutes "30"; seconds are not
            // displayed.
            var left = TimeSpan.FromSeconds(remainingSecs);
            remainday.Text = left.Days.ToString("00");
            remainhour.Text = left.Hours.ToString("00");
            remainmin.Text = left.Minutes.ToString("00");
            // Returning false stops the timer once no time is left.
            if (left > TimeSpan.Zero)
                return true;
            arrowbtn.IsVisible = DiscountLayout.IsVisible = false;
            return false;
        }

        async void TapGestureRecognizer_RightNow(object sender, EventArgs e)
        {
            // An immediate request needs only a selected service, unlike scheduling.
            if (string.IsNullOrWhiteSpace(Settings.ServiceId))
            {
                ToastDialogsHelper.ShowDialog("Advertencia", "Por favor, seleccione el servicio...");
                return;
            }

            Settings.SendNow = true;
            await PopupNavigation.Instance.PushAsync(new CheckDataPopupPage());
        }

        async void TapGestureRecognizer_Schedule(object sender, EventArgs e)
        {
            // Scheduling also needs nonzero coordinates and a non-blank address text.
            if (string.IsNullOrEmpty(Settings.ServiceId) || Settings.Latitude == 0 || Settings.Longitude == 0 || string.IsNullOrWhiteSpace(Settings.Direction))
            {
                ToastDialogsHelper.ShowDialog("Advertencia", "Confirmar Dirección seleccionada y/o Servicio solicitado");

                return;
            }

            // The loading indicator covers the availability call and is hidden before either popup
            // opens.
            ToastDialogsHelper.Loading(true);
            Settings.SendNow = false;
            var isWasherAvalabile = await _viewModel.WasherAvailability();

            ToastDialogsHelper.Loading(false);

            if (isWasherAvalabile)
                await PopupNavigation.Instance.PushAsync(new CheckDataPopupPage());
            else
                await PopupNavigation.Instance.PushAsync(new NoWashersFoundPopupPage());
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var categoryServicePrice = (CategoryServicePrice)args.SelectedItem;

            if (categoryServicePrice == null)
                return;

            // Clearing the selection lets the same row be tapped again. It also raises this event
            // with a null item, which the null check above ignores.
            ServiceListView.SelectedItem = null;

            // The tapped item becomes the selected service and is marked as chosen before
            // ResetSelecteds runs.
            _viewModel.ServiceSelected = categoryServicePrice;
            _viewModel.ServiceSelected.RadioSelected = true;

            if (_viewModel.ServiceSelected != null)
                _viewModel.ResetSelecteds();
        }

        void btn_collapse(object sender, EventArgs e)
        {
            // Toggles the discount panel's visibility; the countdown timer keeps running either
            // way.
            if (DiscountLayout.IsVisible)
            {
                DiscountLayout.IsVisible = false;
            }
            else
            {
                DiscountLayout.IsVisible = true;
            }
        }

        async void Handle_Tapped(object sender, EventArgs e)
        {


            // From WasherIncoming up to, but not including, WasherFinished, the tap opens the
            // washer detail page.
            if (Settings.CurrentWashStatus >= (int)WashStatusEnum.WasherIncoming && Settings.CurrentWashStatus < (int)WashStatusEnum.WasherFinished)
            {
                await NavigationHelper.CheckAndGotoWasherDetailPage();
            }
            else if (Settings.CurrentWashStatus >= 5 && Settings.CurrentWashStatus == (int)WashStatusEnum.WasherFinished)
            {

                var option = await ToastDialogsHelper.ShowGalleryOrQualify();

                // The dialog result is matched by substring, so any other choice does nothing.
                if (option.Contains("Calificar"))
                    await NavigationHelper.QualifyWasherPage();
                else if (option.Contains("fotos"))
                    _viewModel.OnPhotosClickedCommand.Execute(null);
            }
        
    }

        async void btn_SelectAddress(object sender, System.EventArgs e)
        {
            // Address and car choices are made in popups pushed over this page.
            await PopupNavigation.Instance.PushAsync(new SelectAddressPopupPage());
        }
        async void btn_SelectCar(object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new SelectCarPopupPage());
        }

        void GoToMyServices(object sender, System.EventArgs e)
        {
            NavigationHelper.GotoMyServices();
        }
    }
}
