/*
 * Tracks one order on a map by showing the customer's car and the assigned washer as two pins
 * joined by a blue route. The constructor places the camera at the given coordinates, wires the
 * view model's events and runs a first refresh. OnAppearing starts a repeating 10-second timer
 * whose ticks call RefreshMap, and OnDisappearing stops it. Each refresh can fetch the washer's
 * location, then fetches the order and a route from the washer to the car. The refresh stores the
 * washer's location and name in Settings and reads them back, so Settings is the state shared
 * between refreshes and the position button.
 */
using AppClient.Models;
using AppClient.Services;
using AppClient.ViewModels;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using AppClient.Helpers;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WasherMapPage : ContentPage

    {
        /// <summary>
        /// Bound as the page's BindingContext. Refreshes write the washer's name and the remaining
        /// and estimated arrival times into it, and its SubmitOk and OutsideOfRange events drive
        /// navigation and alerts here.
        /// </summary>
        private GoogleMapViewModel _viewModel;
        private Timer timer1;

        /// <summary>
        /// Car pin (mark1) and washer pin (mark2). Every refresh rebuilds both after clearing the
        /// map's pins.
        /// </summary>
        Pin mark1;
        Pin mark2;

        /// <summary>
        /// Pin icons are loaded once in the constructor and reused by every pin built later.
        /// </summary>
        BitmapDescriptor myicon1;
        BitmapDescriptor myicon2;

        public WasherMapPage(double latitude, double longtitude)
        {

            // Refreshes every 10 s. System.Timers raises Elapsed on a thread-pool thread, so
            // RefreshMap has to marshal its map work onto the main thread.
            timer1 = new Timer(10000);


            // Must run before anything touches map, which the XAML creates.
            InitializeComponent();

           myicon1 = BitmapDescriptorFactory.FromBundle("car.png");
           myicon2 = BitmapDescriptorFactory.FromBundle("lavador.png");
            BindingContext = _viewModel = new GoogleMapViewModel();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            _viewModel.SubmitOk += _viewModel_SubmitOk;
            _viewModel.OutsideOfRange += _viewModel_OutsideOfRange;

            List<MapType> MapTypes = new List<MapType>();

            foreach (var mapType in Enum.GetValues(typeof(MapType)))
                MapTypes.Add((MapType)mapType);



            map.MyLocationEnabled = false;
            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.MyLocationButtonEnabled = false;
            // Zoom 16, no rotation and a 60-degree tilt over the coordinates passed in, until the
            // first refresh moves the camera to the washer.
            map.InitialCameraUpdate =  CameraUpdateFactory.NewCameraPosition(new CameraPosition(new Position(latitude, longtitude), 16, 0, 60));

            // The timer only starts in OnAppearing and first fires after one 10-second interval,
            // so this call fills the map right away.
            RefreshMap();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only warns the user; the timer starts and refreshes run whether or not the profile
            // is complete.
            if (!Helpers.UserDataHelper.IsUserDataCompleted())
            {
                Helpers.ToastDialogsHelper.ShowDialog("Datos personales obligatorios", "Para poder realizar el servicio, necesitamos que completes tus datos en Mi Perfil.");
            }

            // Runs on each appearance. InitTimer detaches the handler before attaching it again,
            // so repeated visits never stack handlers.
            InitTimer();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops further ticks while the page is hidden. A refresh that is already queued on
            // the main thread still finishes.
            timer1.Stop();
        }

        private async void _viewModel_OutsideOfRange(object sender, EventArgs e)
        {
            await DisplayAlert("Fuera de cobertura", "Lo sentimos, la dirección ingresada no se encuentra dentro de nuestra cobertura de lavado.", "Aceptar");
        }

        private async void _viewModel_SubmitOk(object sender, EventArgs e)
        {
           await Navigation.PushAsync(new AddressDetailPage(), true);
        }

        /// <summary>
        /// Handler for the position button. It runs one refresh like RefreshMap, but only after
        /// location permission is granted.
        /// </summary>
        void GetCurrentLocation(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // When permission is refused, the handler returns without a message and leaves
                    // the map as it was.
                    var answer = await CheckPermissions();
                    if (answer)
                    {
                        _viewModel.ResetAddresses();
                        var washerid = Settings.WasherId;
                        // The single & evaluates both comparisons. The fetch runs only for a
                        // non-null, non-empty id; otherwise the coordinates last stored in
                        // Settings are used.
                        if (washerid != null & washerid != "")
                        {
                            var url_wa = ServiceUrls.GetWashergeo(washerid);

                            var washerService = new ServiceContext<AppClient.Models.WasherModel>();
                            var washerInfo = await washerService.Get(url_wa);

                                // Overwrites the shared Settings values, so later timer refreshes
                                // also start from this location.
                                Settings.Washerlat = washerInfo.data.geo.Latitude;
                                Settings.Washerlong = washerInfo.data.geo.Longitude;
                                Settings.WasherFullName = washerInfo.data.name + " " + washerInfo.data.lastname;
                        }
                        // The washer's position, used only to centre the camera below.
                        var position = new Position(Settings.Washerlat, Settings.Washerlong);




                        var url_ord = ServiceUrls.GetOrderinfo(Settings.OrderId);

                        var orderService = new ServiceContext<AppClient.Models.OrderModel>();
                        var order = await orderService.Get(url_ord);


                        // Cleared first so the map ends up holding exactly the car and washer pins
                        // from this refresh.
                        map.Pins.Clear();


                        mark1 = new Pin
                        {


                            IsVisible = true,
                            Label = "My Car",

                            Position = new Position(order.geo._latitude, order.geo._longitude),
                            Icon = myicon1,
                            Type = PinType.Place
                        };


                   

                        map.Pins.Add(mark1);

                        mark2 = new Pin
                        {


                            IsVisible = true,
                            Label = "Washer",

                            Position = new Position(Settings.Washerlat, Settings.Washerlong),
                            Icon = myicon2,
                            Type = PinType.Place
                        };
                   
                        map.Pins.Add(mark2);


                        map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(150.0)), true);


                        // The route starts at the washer and ends at the car.
                        var urlroute = ServiceUrls.GetPath(Settings.Washerlat, Settings.Washerlong, order.geo._latitude, order.geo._longitude, "YOUR_GOOGLE_MAPS_API_KEY");


                        var pathService = new ServiceContext<PathModel>();
                        var path = await pathService.Get(urlroute);



                        // Cleared even when no route comes back, so an outdated route never stays
                        // on screen. Unlike RefreshMap, a missing route shows no toast here.
                        map.Polylines.Clear();

                        if (path != null && path.routes != null && path.routes.Count > 0)
                        {
                            var lista = decodePoly(path.routes[0].overview_polyline.points);
                            // Every pair of neighbouring points becomes its own two-point
                            // polyline, so 4 decoded points draw 3 segments and a single point
                            // draws none.
                            for (int i = 0; i < lista.Count - 1; i++)
                            {
                                Polyline polyline = new Polyline
                                {
                                    StrokeColor = Color.Blue,
                                    StrokeWidth = 5
                                };
                                polyline.Positions.Add(new Position(lista[i].Latitude, lista[i].Longitude));
                                polyline.Positions.Add(new Position(lista[i + 1].Latitude, lista[i + 1].Longitude));

                                map.Polylines.Add(polyline);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // As a refresh does: an unreachable service or an empty answer shows its
                    // message instead of ending the app.
                    ToastDialogsHelper.ShowToast(ex.Message);
                    // Also reports the exception to App Center Crashes, so failed refreshes are
                    // recorded without crashing the app.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }


            });
        }

        private async System.Threading.Tasks.Task<bool> CheckPermissions()
        {
            try
            {
                // Returns true only when LocationWhenInUse ends up Granted, either already or
                // after the request below. Every other status, and any exception, gives false.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                if (status != PermissionStatus.Granted)
                {
                    // The explanation alert appears only when the platform says a rationale should
                    // be shown. The request follows either way.
                    var shouldShowRationale = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.LocationWhenInUse);
                    if (shouldShowRationale)
                    {
                        await DisplayAlert("Permisos de Ubicación", "Es necesario activar los permisos para utilizar tu GPS", "OK");
                    }
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.LocationWhenInUse });
                    // If the result lacks the permission's key, status keeps the value from the
                    // first check.
                    if (results.ContainsKey(Permission.LocationWhenInUse))
                    {
                        status = results[Permission.LocationWhenInUse];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                // Something went wrong
                return false;
            }
        }


        /// <summary>
        /// Decodes the encoded polyline format used by Google's Directions API into positions. Each
        /// value is a run of characters, each minus 63, that carries 5 bits. A chunk of 32 or more
        /// has its continuation bit set. The lowest bit of the result marks a negative value,
        /// stored as ~(result &gt;&gt; 1). Values are deltas added onto lat and lng and divided by
        /// 1e5. Example: "A?" gives 'A' = 65, chunk 2, delta +1, so lat = 0.00001, and '?' = 63,
        /// chunk 0, so lng = 0. "@?" gives -0.00001. An empty string returns an empty list.
        /// </summary>
        private List<Position> decodePoly(string encoded)
        {
            List<Position> polyline = new List<Position>();
            char[] chars = encoded.ToCharArray();
            int index = 0;
            int length = chars.Length;
            int lat = 0;
            int lng = 0;
            while (index < length)
            {
                int chunk;
                int shift = 0;
                int result = 0;
                do
                {
                    // A string that ends partway through a value makes this index run past the end
                    // and throw, and the callers' catch blocks then show the message.
                    chunk = chars[index++] - 63;
                    result |= (chunk & 0x1F) << shift;
                    shift += 5;
                } while (chunk >= 32);
                int deltaLat = ((result & 1) != 0) ? ~(result >> 1) : (result >> 1);
                lat += deltaLat;
                shift = 0;
                result = 0;
                do
                {
                    chunk = chars[index++] - 63;
                    result |= (chunk & 0x1F) << shift;
                    shift += 5;
                } while (chunk >= 32);
                int deltaLng = ((result & 1) != 0) ? ~(result >> 1) : (result >> 1);
                lng += deltaLng;

                // lat and lng hold running totals in units of 1e-5 degrees, so every point depends
                // on all the points before it.
                var position = new Position(lat / 1E5, lng / 1E5);
                polyline.Add(position);
            }
            return polyline;
        }


        public void InitTimer()
        {
            // AutoReset makes Elapsed fire every interval, not just once.
            timer1.AutoReset = true;
            timer1.Elapsed -= new ElapsedEventHandler(timer1_Tick);
            timer1.Elapsed += new ElapsedEventHandler(timer1_Tick);
            timer1.Start();
        }

        private void RefreshMap()
        {
            Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var washerid = Settings.WasherId;
                        if (washerid != null & washerid != "")
                        {
                            var url_wa = ServiceUrls.GetWashergeo(washerid);

                            var washerService = new ServiceContext<AppClient.Models.WasherModel>();
                            var washerInfo = await washerService.Get(url_wa);

                            Settings.Washerlat = washerInfo.data.geo.Latitude;
                            Settings.Washerlong = washerInfo.data.geo.Longitude;
                            Settings.WasherFullName = washerInfo.data.name + " " + washerInfo.data.lastname;
                        }
                        // Uses the name from Settings even when no washer id was set, so an
                        // earlier fetched name stays displayed.
                        _viewModel.washerfullname = Settings.WasherFullName;

                        var url_ord = ServiceUrls.GetOrderinfo(Settings.OrderId);
                        var orderService = new ServiceContext<AppClient.Models.OrderModel>();
                        // The order supplies the car's position and the estimated arrival used for
                        // both time labels.
                        var order = await orderService.Get(url_ord);






                        // Shows the whole minutes left, hours included and seconds dropped, and 0
                        // once the time is past. For example, 1 h 25 min 40 s shows "85 Min".
                        _viewModel.remaintime = (int)Math.Max(0, (order.estimated_arrival - DateTime.Now).TotalMinutes) + " Min";
                        // Shows the 24-hour clock time of arrival, for example 14:05 hrs.
                        _viewModel.estimatetime = order.estimated_arrival.ToString("HH:mm") + " hrs";
                        map.Pins.Clear();


                        mark1 = new Pin
                        {


                            IsVisible = true,
                            Label = "My Car",

                            Position = new Position(order.geo._latitude, order.geo._longitude),
                            Icon = myicon1,
                            Type = PinType.Place
                        };




                        map.Pins.Add(mark1);

                        mark2 = new Pin
                        {


                            IsVisible = true,
                            Label = "Washer",

                            Position = new Position(Settings.Washerlat, Settings.Washerlong),
                            Icon = myicon2,
                            Type = PinType.Place
                        };
                       
                        map.Pins.Add(mark2);


                        // Centres on the washer pin with a 150 m radius, so the camera follows the
                        // washer on each tick.
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(mark2.Position, Distance.FromMeters(150.0)),true);


                        var urlroute = ServiceUrls.GetPath(Settings.Washerlat, Settings.Washerlong, order.geo._latitude, order.geo._longitude, "YOUR_GOOGLE_MAPS_API_KEY");

                        var pathService = new ServiceContext<PathModel>();
                        var path = await pathService.Get(urlroute);

                     

                        map.Polylines.Clear();
                        // Each way of getting no drawable route (no response, no routes, no
                        // decoded points) shows its own toast, after the old route has already
                        // been cleared.
                        if (path != null)
                        {
                            if (path.routes != null && path.routes.Count > 0)
                            {

                                var lista = decodePoly(path.routes[0].overview_polyline.points);
                                if (lista != null && lista.Count > 0)
                                {
                                    for (int i = 0; i < lista.Count - 1; i++)
                                    {
                                        Polyline polyline = new Polyline
                                        {
                                            StrokeColor = Color.Blue,
                                            StrokeWidth = 5
                                        };
                                        polyline.Positions.Add(new Position(lista[i].Latitude, lista[i].Longitude));
                                        polyline.Positions.Add(new Position(lista[i + 1].Latitude, lista[i + 1].Longitude));

                                        map.Polylines.Add(polyline);
                                    }
                                }
                                else
                                {
                                    ToastDialogsHelper.ShowToast("No consiguió posiciones");
                                }
                            }
                            else
                            {
                                ToastDialogsHelper.ShowToast("La ruta no está disponible entre");
                            }

                        }
                        else
                        {
                            ToastDialogsHelper.ShowToast("No obtuvimos respuesta");
                        }

                    }
                    catch (Exception e)
                    {
                        // Catches failures such as an unreachable service, a null field in a
                        // response or a malformed polyline, and shows the message as a toast.
                        ToastDialogsHelper.ShowToast(e.Message);
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    }

                });
        }

        /// <summary>
        /// Raised on a thread-pool thread every 10 seconds while the timer runs. It does not wait
        /// for an earlier refresh to finish.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            RefreshMap();
        }
    }
}
