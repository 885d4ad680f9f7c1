/*
 * Lets the user choose a service address on a Google map in one of three ways: by typing and
 * getting place suggestions from the view model, by picking a suggestion, or by using the device
 * location. When a lookup succeeds, the address and coordinates are written to Settings, earlier
 * pins are replaced by a single draggable pin, and the camera zooms to a 200 m radius around it.
 * The isfirst flag makes the next text change skip the suggestion request when the address text
 * was filled in by code. The view model's SubmitOk event opens AddressDetailPage, and its
 * OutsideOfRange event shows a coverage alert.
 */
using AppClient.Controls;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using AppClient.ViewModels;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Plugin.Permissions;
using Device = Xamarin.Forms.Device;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectionMapPage : ContentPage
    {
        GoogleMapViewModel _viewModel;
        AddressInfo selectedaddress;
        /// <summary>
        /// When true, the next OnTextChanged that would fetch predictions instead clears this flag
        /// and hides the suggestion list. It is set at construction when a direction was saved, and
        /// after a GPS lookup.
        /// </summary>
        bool isfirst;

        public DirectionMapPage(string title = null)
        {
            // Computed from the saved direction before the entry is filled below, so that filling
            // it in does not count as typing.
            isfirst = !string.IsNullOrWhiteSpace(Settings.Direction);
            InitializeComponent();

            BindingContext = _viewModel = new GoogleMapViewModel();

            if (!string.IsNullOrWhiteSpace(title))
            {
                // A blank or null title keeps the view model's own TitlePage.
                _viewModel.TitlePage = title;
            }
            selectedaddress = new AddressInfo();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            _viewModel.SubmitOk += _viewModel_SubmitOk;
            _viewModel.OutsideOfRange += _viewModel_OutsideOfRange;

            List<MapType> mapTypes = new List<MapType>();
            foreach (MapType maptype in Enum.GetValues(typeof(Xamarin.Forms.GoogleMaps.MapType)))
            {
                mapTypes.Add(maptype);
            }
            // The map's built-in location layer and buttons are off; the device location is
            // handled by GetCurrentLocation instead.
            map.MyLocationEnabled = false;
            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.MyLocationButtonEnabled = false;
            if (!string.IsNullOrWhiteSpace(Settings.Direction))
            {
                entryAddress.Text = Settings.Direction;
                // The place details are fetched again using the saved PlaceId. SearchAddress is
                // async void, so the constructor returns before the pin appears.
                SearchAddress(Settings.Direction, Settings.PlaceId);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs every time the page shows. The dialog only informs the user and does not block
            // the page.
            if (!UserDataHelper.IsUserDataCompleted())
            {
                Helpers.ToastDialogsHelper.ShowDialog("Datos personales obligatorios", "Para poder realizar el servicio, necesitamos que completes tus datos en Mi Perfil.");
            }
        }

        async void _viewModel_OutsideOfRange(object sender, EventArgs e)
        {
            await DisplayAlert("Fuera de cobertura", "Lo sentimos, la dirección ingresada no se encuentra dentro de nuestra cobertura de lavado.", "Aceptar");
        }

        private async void _viewModel_SubmitOk(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AddressDetailPage(), true);
        }

        async void OnTextChanged(object sender, EventArgs eventArgs)
        {
            // A change caused by tapping a suggestion arrives with IsTappedAddress true. It falls
            // to the else branch, which clears the flag so that the next typed change fetches
            // predictions again. Clearing the text also lands there.
            if (_viewModel.FullAddress != null && !string.IsNullOrWhiteSpace(_viewModel.FullAddress) && !_viewModel.IsTappedAddress)
            {
                if (!isfirst)
                    await _viewModel.GetPlacesPredictionsAsync();
                else
                {
                    // The flag is used once, so only the first programmatic fill is ignored.
                    isfirst = false;
                    _viewModel.noShowListItems = true;
                    _viewModel.ShowListItems = false;

                }
            }
            else
            {
                _viewModel.IsTappedAddress = false;
            }
        }

        /// <summary>
        /// Looks up the place by placeId only. It clears the view model's address list, then calls
        /// the place details service. A null response shows a toast. A response whose result is
        /// null does nothing. An exception hides the loading indicator and shows "not found".
        /// </summary>
        private async void SearchAddress(string addressToFind, string placeId)
        {
            try
            {
                _viewModel.ResetAddresses();
                var url = ServiceUrls.GetAddressFromPlaceID(placeId);
                var service = new ServiceContext<GetDataFromPlaceId>();
                var getDataFromPlaceId = await service.Get(url);
                Pin pin = null;

                if (getDataFromPlaceId != null)
                {
                    if (getDataFromPlaceId.result != null)
                    {
                        // Settings are updated before the pin is built. If the label below throws,
                        // for example because there are fewer than two address components,
                        // Settings keep the new place while the map is left with no pins.
                        Settings.Direction = getDataFromPlaceId.result.formatted_address;
                        Settings.Latitude = getDataFromPlaceId.result.geometry.location.lat;
                        Settings.Longitude = getDataFromPlaceId.result.geometry.location.lng;
                        map.Pins.Clear();
                        // The label joins component 1, "N°" and component 0 with no space between
                        // them: with components "123" and "Main St" it becomes "Main StN°123".
                        pin = new Pin
                        {
                            Type = PinType.SearchResult,
                            Label = getDataFromPlaceId.result.address_components[1].short_name + "N°" + getDataFromPlaceId.result.address_components[0].short_name,
                            Position = new Position(Settings.Latitude, Settings.Longitude),
                            Rotation = 0,
                            Tag = "id_local",
                            IsVisible = true,
                            IsDraggable = true
                        };
                        _viewModel.ShowListItems = false;
                        _viewModel.noShowListItems = true;
                        map.Pins.Add(pin);
                        // A 200 m radius frames roughly the surrounding block.
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, Distance.FromMeters(200)));
                    }
                }
                else
                {
                    ToastDialogsHelper.ShowToast("No obtuvimos respuesta");
                }
            }
            catch (Exception)
            {
                ToastDialogsHelper.Loading(false);
                ToastDialogsHelper.ShowToast("Dirección no encontrada");
            }
        }

        /// <summary>
        /// The handler runs again with a null item when the selection is cleared at the end of this
        /// method, and that second call returns early.
        /// </summary>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            selectedaddress = (AddressInfo)e.SelectedItem;
            if (selectedaddress == null)
            {
                return;
            }
            SearchAddress(selectedaddress.Address, selectedaddress.PlaceId);
            // IsTappedAddress is set before FullAddress so that the text change caused by the next
            // line skips the prediction request. SearchAddress is not awaited and completes later.
            _viewModel.IsTappedAddress = true;
            _viewModel.FullAddress = selectedaddress.Address;
            ((ListView)sender).SelectedItem = null;
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The empty text reaches the else branch of OnTextChanged, which resets
            // IsTappedAddress.
            _viewModel.FullAddress = "";
            _viewModel.ResetAddresses();
        }

        private void GetCurrentLocation(object sender, EventArgs e)
        {
            // Everything runs on the UI thread, because it touches the map, the view model and the
            // alerts.
            Device.BeginInvokeOnMainThread(async () => 
            {
                // Returns true only when location permission is granted. Otherwise nothing happens
                // and no alert is shown.
                bool permition = await CheckPermissions();

                if (permition)
                {
                    var locator = Plugin.Geolocator.CrossGeolocator.Current;
                    // A null locator also ends silently.
                    if (locator != null)
                    {
                        Pin pin = null;
                        if (locator.IsGeolocationEnabled)
                        {

                            // Gives up after 10 seconds and does not request heading. A fix that
                            // fails counts as none found.
                            Plugin.Geolocator.Abstractions.Position location = null;
                            try
                            {
                                location = await locator.GetPositionAsync(
                                    TimeSpan.FromSeconds(10),
                                    default(System.Threading.CancellationToken),
                                    false);
                            }
                            catch (Exception) { }
                            if (location != null)
                            {
                                // Set before FullAddress is filled below, so that the filled-in
                                // text does not trigger a prediction request.
                                isfirst = true;
                                // The address list is cleared even when reverse geocoding then
                                // finds nothing.
                                _viewModel.ResetAddresses();
                                var pos = new Position(location.Latitude, location.Longitude);
                                // A pin is placed and the coordinates are saved only if reverse
                                // geocoding returns an address. Otherwise (also when it fails) the
                                // camera still moves to the raw position, and Settings keep the
                                // previous spot.
                                List<Plugin.Geolocator.Abstractions.Address> addresslist = null;
                                try
                                {
                                    addresslist = (await locator.GetAddressesForPositionAsync(new Plugin.Geolocator.Abstractions.Position(location.Latitude, location.Longitude), null))?.ToList();
                                }
                                catch (Exception) { }
                                if (addresslist != null && addresslist.Any())
                                {

                                    // Only the first address is used. Any missing part is joined
                                    // as an empty string, which gives results such as " N°, ...".
                                    var street = addresslist.FirstOrDefault().Thoroughfare;
                                    var streetNumber = addresslist.FirstOrDefault().SubThoroughfare;
                                    var state = addresslist.FirstOrDefault().SubAdminArea;
                                    var city = addresslist.FirstOrDefault().Locality;
                                    var country = addresslist.FirstOrDefault().CountryName;
                                    // The displayed text uses " N°", while the saved direction
                                    // uses a plain space. For street "Main" and number "12" this
                                    // gives "Main N°12, ..." and "Main 12, ...". Settings.PlaceId
                                    // is not changed here.
                                    _viewModel.FullAddress = street + " N°" + streetNumber + ", " + state + ", " + city + ", " + country;
                                    Settings.Direction = street + " " + streetNumber + ", " + state + ", " + city + ", " + country;
                                    map.Pins.Clear();
                                    pin = new Pin
                                    {
                                        Type = PinType.SearchResult,
                                        Label = street + " N°" + streetNumber,
                                        Address = city + ", " + country,
                                        Position = new Position(location.Latitude, location.Longitude),
                                        Rotation = 0,
                                        Tag = "id_local",
                                        IsVisible = true,
                                        IsDraggable = true
                                    };
                                    Settings.Latitude = pin.Position.Latitude;
                                    Settings.Longitude = pin.Position.Longitude;
                                    map.Pins.Add(pin);
                                }
                                // This runs whether or not a pin was placed.
                                map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMeters(200)));
                            }
                            else
                            {
                                await DisplayAlert("No encontrado", "No se encontraron resultados", "Cerrar");
                            }

                        }
                        else
                        {
                            await DisplayAlert("GPS Desactivado", "Para continuar debes activar el GPS", "Cerrar");
                        }

                    }
                }
            });

        }

        /// <summary>
        /// Returns true when the permission was already granted or is granted by the request. A
        /// missing key in the results leaves the earlier, non-granted status, which gives false.
        /// Any exception also gives false.
        /// </summary>
        private async Task<bool> CheckPermissions()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (status != PermissionStatus.Granted)
                {
                    // The explanation is shown before the system prompt, but only when the
                    // platform asks for one.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.LocationWhenInUse))
                    {
                        await DisplayAlert("Permisos de Ubicación", "Es necesario activar los permisos para utilizar tu GPS", "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.LocationWhenInUse });

                    if (results.ContainsKey(Permission.LocationWhenInUse))
                    {
                        status = results[Permission.LocationWhenInUse];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
