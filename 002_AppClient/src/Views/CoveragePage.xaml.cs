/*
 * Shows a Google map page where the user finds an address, either from the device location or by
 * tapping a place suggestion, and learns whether the service covers it. The parameterless
 * GetCurrentLocation runs from the constructor. It asks for location permission, reverse geocodes
 * the fix, fills FullAddress, draws the coverage polygons fetched from the server and drops a "Yo"
 * pin. The event-handler overload and SearchAddress both pass their coordinates to
 * OnSubmitAddress, which asks the server through CheckRange and sets the view model's yes/no flags
 * and bottom text. OnTextChanged and ListView_ItemSelected share the isfirst and IsTappedAddress
 * flags, which make OnTextChanged skip the predictions request once after a location fill or a
 * tapped suggestion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppClient.Controls;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using AppClient.ViewModels;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoveragePage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and set as BindingContext. View state such as FullAddress,
        /// bottomtext, the yes/no flags and the list flags is written here rather than to controls.
        /// </summary>
        private GoogleMapViewModel _viewModel;
        private BitmapDescriptor myicon;
        /// <summary>
        /// Holds the last suggestion tapped in the list. It becomes null when the handler clears
        /// the list selection.
        /// </summary>
        private AddressInfo selectedaddress;
        /// <summary>
        /// Holds the "Yo" pin placed by the parameterless location lookup.
        /// </summary>
        private Xamarin.Forms.GoogleMaps.Pin mark1;
        /// <summary>
        /// Set by the constructor and by the location handler just before FullAddress is filled.
        /// While true, the next non-empty, untapped text change only hides the suggestion list and
        /// clears the flag, instead of fetching predictions.
        /// </summary>
        private bool isfirst;
        public CoveragePage()
        {
            isfirst = true;
            InitializeComponent();
            BindingContext = _viewModel = new GoogleMapViewModel();
            On<iOS>().SetUseSafeArea(true);
            selectedaddress = new AddressInfo();
            _viewModel.bottomtext = "Ingresar Dirección";
            var values = new List<MapType>();
            foreach (MapType type in Enum.GetValues(typeof(MapType)))
            {
                values.Add(type);
            }

            // The user's position is shown as a pin added by GetCurrentLocation, not as the map's
            // built-in marker.
            map.MyLocationEnabled = false;

            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.MyLocationButtonEnabled = false;
            // Sets the starting camera to zoom 10, bearing 0 and tilt 60. It is used until a
            // location is found and the map moves.
            map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(-24.23515565161732, -69.33585411822824), 10, 0, 60));
            // Posts its work to the main thread, so the lookup runs only after the constructor has
            // returned.
            GetCurrentLocation();
        }

        /// <summary>
        /// Returns true only when location-when-in-use ends up Granted. If it is not yet granted,
        /// it shows an explanation when the platform asks for one, then requests the permission. It
        /// takes the new status when the result contains it; otherwise the earlier status decides.
        /// Any exception counts as not granted.
        /// </summary>
        async Task<bool> CheckPermissions()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (status != PermissionStatus.Granted)
                {
                    bool shouldShow = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.LocationWhenInUse);

                    if (shouldShow)
                    {
                        await this.DisplayAlert("Permisos de Ubicación", "Es necesario activar los permisos para utilizar tu GPS", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);
                    if (results.ContainsKey(Permission.LocationWhenInUse))
                    {
                        status = results[Permission.LocationWhenInUse];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces every polygon on the map with the coverage areas returned by the polygon
        /// service. Callers cannot await it, so the map changes whenever the response arrives.
        /// </summary>
        private async void Drawpolygon()
        {
            map.Polygons.Clear();
            string url = ServiceUrls.GetPolygon();
            ServiceContext<CityModel> service = new ServiceContext<CityModel>();
            var response = await service.Get(url);
            // A response that is not a CityModel, null included, shows one toast. A CityModel with
            // null or empty data shows the other.
            if (response is CityModel mypolygon)
            {
                if (!(mypolygon.data is null) && mypolygon.data.Count != 0)
                {
                    for (int i = 0; i < mypolygon.data.Count; i++)
                    {
                        // Each entry is one area, written as comma-space separated numbers that
                        // alternate longitude then latitude, with a dot as decimal separator.
                        string[] input = mypolygon.data[i].Split(", ", StringSplitOptions.None);

                        var polygon = new Xamarin.Forms.GoogleMaps.Polygon
                        {
                            StrokeWidth = 3,
                            StrokeColor = Color.FromHex("#a8dc3b"),
                            FillColor = Color.FromRgba(0.8, 0.9, 0.6, 0.6)
                        };

                        // Reads the numbers in pairs, taking latitude from the odd index and
                        // longitude from the even one, and stops one pair short of the end. With 8
                        // numbers there are 4 pairs, j runs 0 to 2, and three corners are added.
                        // With 7 numbers, 7/2 - 1 = 2 corners, and the trailing number is ignored.
                        for (var j = 0; j < (input.Length/2) - 1; j++)
                        {
                            // InvariantCulture makes the dot parse as the decimal point whatever
                            // the device language is.
                            Position position = new Position(Convert.ToDouble(input[j * 2 + 1], System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(input[j * 2], System.Globalization.CultureInfo.InvariantCulture));
                            polygon.Positions.Add(position);
                        }
                        map.Polygons.Add(polygon);
                    }
                }
                else
                {
                    ToastDialogsHelper.ShowToast("No obtuvimos respuesta_1 ");
                }
            }
            else
            {
                ToastDialogsHelper.ShowToast("No obtuvimos respuesta ");
            }
        }

        /// <summary>
        /// Event-handler overload of the location lookup. Unlike the parameterless version, it
        /// resets isfirst and checks coverage of the fix through OnSubmitAddress. It drops a
        /// draggable search-result pin instead of the "Yo" pin and does not redraw polygons. Denied
        /// permission or a null locator ends silently; GPS off or no fix shows an alert.
        /// </summary>
        private void GetCurrentLocation(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool checkPermission = await CheckPermissions();
                if (checkPermission)
                {
                    var locator = CrossGeolocator.Current;
                    if (!(locator is null))
                    {
                        Xamarin.Forms.GoogleMaps.Pin mark2 = null;

                        if (locator.IsGeolocationEnabled)
                        {
                            // A fix that fails counts as none found.
                            Plugin.Geolocator.Abstractions.Position location = null;
                            try
                            {
                                // Waits up to 10 seconds for a fix.
                                location = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                            }
                            catch (Exception) { }
                            if (!(location is null))
                            {
                                
                                // Set before FullAddress is filled below, so the next text change
                                // hides the suggestion list instead of fetching predictions.
                                isfirst = true;
                                _viewModel.ResetAddresses();
                                var position = new Position(location.Latitude, location.Longitude);

                                // Not awaited, so the coverage check runs alongside the reverse
                                // geocoding and pin placement below.
                                OnSubmitAddress(position.Latitude, position.Longitude);
                                // A lookup that fails finds no address.
                                List<Plugin.Geolocator.Abstractions.Address> adresses = null;
                                try
                                {
                                    adresses = (await locator.GetAddressesForPositionAsync(new Plugin.Geolocator.Abstractions.Position(location.Latitude, location.Longitude), null))?.ToList();
                                }
                                catch (Exception) { }

                                if (!(adresses is null) && adresses.Any())
                                {
                                    var street = adresses.FirstOrDefault()?.Thoroughfare;
                                    var streetNumber = adresses.FirstOrDefault()?.SubThoroughfare;
                                    var state = adresses.FirstOrDefault()?.SubAdminArea;
                                    var city = adresses.FirstOrDefault()?.Locality;
                                    var country = adresses.FirstOrDefault()?.CountryName;
                                    // Missing parts become empty text. For example, street "Main",
                                    // number "12", state "A", city "B" and country "C" give "Main
                                    // N°12, A, B, C".
                                    _viewModel.FullAddress = street + " N°" + streetNumber + ", " + state + ", " + city + ", " + country;


                                    // Removes any earlier pin, so only the new one remains.
                                    map.Pins.Clear();
                                    mark2 = new Xamarin.Forms.GoogleMaps.Pin
                                    {

                                        Type = PinType.SearchResult,

                                        Label = street + " N°" + streetNumber,
                                        Address = city + ", " + country,

                                        Position = new Position(location.Latitude, location.Longitude),

                                        Rotation = 0,

                                        Tag = "id_local",

                                        IsVisible = true,

                                        IsDraggable = true,

                                    };
                                    map.Pins.Add(mark2);
                                }

                                // Centers on the fix with a 10-mile radius, even when no address
                                // was found.
                                map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.GoogleMaps.Distance.FromMiles(10)));

                            }
                            else
                            {
                                await this.DisplayAlert("No encontrado", "No se encontraron resultados", "Cerrar");
                            }
                        }
                        else
                        {
                            await this.DisplayAlert("GPS Desactivado", "Para continuar debes activar el GPS", "Cerrar");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Asks the range service whether a point is covered. The doubles are formatted with the
        /// device culture and commas turned into dots, so -24,5 under a comma culture becomes -24.5
        /// in the URL. A null response counts as not covered.
        /// </summary>
        public async Task<bool> CheckRange(double latd, double lond)
        {
            ServiceContext<RangeModel> service = new ServiceContext<RangeModel>();
            String lat = latd.ToString().Replace(",", ".");
            String lon = lond.ToString().Replace(",", ".");

            var range = await service.Get(ServiceUrls.InsideRange(lat, lon));

            return range != null && range.inside_range;
        }
        /// <summary>
        /// Runs one coverage check at a time: while IsBusy is true, further calls return at once
        /// and are dropped. The loading indicator follows IsBusy. The result sets showno to the
        /// opposite of showyes, so exactly one of them is true, and sets the matching bottomtext.
        /// </summary>
        public async void OnSubmitAddress(double latd, double lond)
        {
            if(IsBusy)
            {
                return;
            }
            IsBusy = true;
            ToastDialogsHelper.Loading(IsBusy);
            var isCovered = await CheckRange(latd, lond);
            IsBusy = false;
            ToastDialogsHelper.Loading(IsBusy);
            _viewModel.showno = !isCovered;
            if (isCovered)
            {
                _viewModel.bottomtext = "¡Si tenemos cobertura!";
                _viewModel.showyes = true;
            }
            else
            {
                _viewModel.showyes = false;
                _viewModel.bottomtext = "No tenemos cobertura!";
            }
        }

        /// <summary>
        /// Looks up a tapped suggestion by its place id and starts the coverage check for its
        /// coordinates. It then replaces the pins with one draggable pin, hides the suggestion list
        /// and moves the map. An exception raised here, such as fewer than two address components
        /// for the label, hides the loading indicator and shows a not-found toast.
        /// </summary>
        private async void SearchAddress(string addressToFind, string placeId)
        {
            try
            {
                _viewModel.ResetAddresses();

                Xamarin.Forms.GoogleMaps.Pin mark2 = null;

                string url = ServiceUrls.GetAddressFromPlaceID(placeId);
                ServiceContext<GetDataFromPlaceId> service = new ServiceContext<GetDataFromPlaceId>();
                var response = await service.Get(url);
                if (response is GetDataFromPlaceId address)
                {
                    // A response with no result does nothing further and shows no toast.
                    if (!(address.result is null))
                    {
                        double lat = address.result.geometry.location.lat;
                        double lon = address.result.geometry.location.lng;

                        // Called before the pin is built, so the check is already running even if
                        // building the label throws.
                        OnSubmitAddress(lat, lon);

                        map.Pins.Clear();
                        mark2 = new Xamarin.Forms.GoogleMaps.Pin
                        {

                            Type = PinType.SearchResult,

                            Label = address.result.address_components[1].short_name + "N°" + address.result.address_components[0].short_name,

                            Position = new Position(lat, lon),

                            Rotation = 0,

                            Tag = "id_local",

                            IsVisible = true,

                            IsDraggable = true,

                        };
                        // The two list flags are kept as opposites; here the suggestion list is
                        // hidden.
                        _viewModel.ShowListItems = false;
                        _viewModel.noShowListItems = true;

                        map.Pins.Add(mark2);
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(mark2.Position, Xamarin.Forms.GoogleMaps.Distance.FromMiles(10)));
                    }

                }
                else
                {
                    ToastDialogsHelper.ShowToast("No obtuvimos respuesta");
                }

            }
            catch (Exception ex)
            {
                ToastDialogsHelper.Loading(false);
                ToastDialogsHelper.ShowToast("Dirección no encontrada");

            }
        }

        /// <summary>
        /// Ignores null, which arrives when the selection is cleared at the end of this handler;
        /// clearing it also lets the same item be tapped again. IsTappedAddress is set before
        /// FullAddress, so the next run of OnTextChanged skips predictions and clears the flag.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            selectedaddress = (AddressInfo)e.SelectedItem;
            if (selectedaddress is null)
            {
                return;
            }

            // Not awaited, so the place lookup finishes after this handler returns.
            SearchAddress(selectedaddress.Address, selectedaddress.PlaceId);
            _viewModel.IsTappedAddress = true;
            _viewModel.FullAddress = selectedaddress.Address;
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
            
        }

        /// <summary>
        /// Fetches place predictions for the typed address, with two exceptions. Right after a
        /// location fill (isfirst true), it hides the list and clears isfirst. After a tapped
        /// suggestion (IsTappedAddress true), it only clears that flag. Null or whitespace text
        /// also clears IsTappedAddress.
        /// </summary>
        private async void OnTextChanged(object sender, EventArgs eventArgs)
        {
            if (!(_viewModel.FullAddress is null) && !string.IsNullOrWhiteSpace(_viewModel.FullAddress) && !_viewModel.IsTappedAddress)
            {
                if (!isfirst)
                {
                    await _viewModel.GetPlacesPredictionsAsync();
                }
                else
                {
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
        /// Runs at page start. With permission and GPS on, it reverse geocodes the fix and redraws
        /// the coverage polygons. When an address is found, it fills FullAddress and replaces the
        /// pins with a "Yo" pin. It does not check coverage of the fix.
        /// </summary>
        private void GetCurrentLocation()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool checkPermission = await CheckPermissions();
                if (checkPermission)
                {
                    var locator = CrossGeolocator.Current;
                    if (!(locator is null))
                    {
                        if (locator.IsGeolocationEnabled)
                        {
                            // Waits at most 10 seconds for a fix; one that fails counts as none
                            // found.
                            Plugin.Geolocator.Abstractions.Position location = null;
                            try
                            {
                                location = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                            }
                            catch (Exception) { }
                            if (!(location is null))
                            {
                                _viewModel.ResetAddresses();
                                var position = new Position(location.Latitude, location.Longitude);

                                // A lookup that fails finds no address.
                                List<Plugin.Geolocator.Abstractions.Address> adresses = null;
                                try
                                {
                                    adresses = (await locator.GetAddressesForPositionAsync(new Plugin.Geolocator.Abstractions.Position(location.Latitude, location.Longitude), null))?.ToList();
                                }
                                catch (Exception) { }

                                // Not awaited; the polygons are fetched once a fix exists, whether
                                // or not an address was found.
                                Drawpolygon();
                                if (!(adresses is null) && adresses.Any())
                                {
                                    var street = adresses.FirstOrDefault()?.Thoroughfare;
                                    var streetNumber = adresses.FirstOrDefault()?.SubThoroughfare;
                                    var state = adresses.FirstOrDefault()?.SubAdminArea;
                                    var city = adresses.FirstOrDefault()?.Locality;
                                    var country = adresses.FirstOrDefault()?.CountryName;
                                    _viewModel.FullAddress = street + " N°" + streetNumber + ", " + state + ", " + city + ", " + country;

                                    map.Pins.Clear();

                                    // Kept in mark1 rather than a local, and left non-draggable,
                                    // unlike the handler overload's pin.
                                    mark1 = new Xamarin.Forms.GoogleMaps.Pin
                                    {
                                        IsVisible = true,

                                        Label = "Yo",

                                        Position = new Position(position.Latitude, position.Longitude),

                                        Type = PinType.Place

                                    };
                                    map.Pins.Add(mark1);
                                }
                                map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.GoogleMaps.Distance.FromMiles(10)));

                            }
                            else
                            {
                                // Shows the same alerts as the handler overload; denied permission
                                // or a null locator ends with no message.
                                await this.DisplayAlert("No encontrado", "No se encontraron resultados", "Cerrar");
                            }
                        }
                        else
                        {
                            await this.DisplayAlert("GPS Desactivado", "Para continuar debes activar el GPS", "Cerrar");
                        }
                    }
                }
            });
        }
    }
}
