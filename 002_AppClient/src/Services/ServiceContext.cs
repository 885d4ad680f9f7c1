/*
 * Sends JSON requests to the backend and parses the responses into T with Newtonsoft.Json, using
 * one ServiceContext per response type. Get, GetAll, Post and Put go through a static HttpClient
 * that each constructor replaces, while Delete and Patch build and dispose their own client. Every
 * method first checks Xamarin.Essentials connectivity; if there is none or it is unknown, it shows
 * a dialog and returns default or null without sending a request. Get, GetAll, Post and Patch
 * treat a 401 by logging off through Settings and making LoginPage the main page. ServiceUrls
 * builds the addresses.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppClient.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Essentials;

namespace AppClient.Services
{
    /// <summary>
    /// T is the type each response body is parsed into; GetAll parses a JSON array into
    /// List&lt;T&gt; instead.
    /// </summary>
    public class ServiceContext<T>
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type, so this client is shared
        /// by every ServiceContext&lt;T&gt; with the same T. The constructor, Get, GetAll, Post and
        /// Put all use it.
        /// </summary>
        static HttpClient client;

        public ServiceContext()
        {
            // Every construction replaces the shared client. It is set up before it is shared:
            // another instance may already send through the shared one.
            var shared = new HttpClient();
            shared.DefaultRequestHeaders.Accept.Clear();
            shared.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // A one-minute timeout; Put bounds its own request to 30 seconds.
            shared.Timeout = new TimeSpan(0, 1, 0);
            client = shared;
        }

        public async Task<T> Get(string serviceUrl)
        {
            // This token has no timeout and nothing in Get cancels it, so the client's one-minute
            // Timeout is what bounds the request.
            var cts = new CancellationTokenSource();

            // With no network or an unknown state, Get shows a dialog and returns default(T),
            // which is null for reference types, before any request is made.
            if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                Helpers.ToastDialogsHelper.ShowDialog("Sin conexión", "Verifique su conexión a internet y vuelta a intentarlo más tarde");
                return default(T);
            }

            // Exceptions from the request itself, such as a timeout or a network failure, are not
            // caught and reach the caller. ConfigureAwait(true) continues on the captured context,
            // and that is where the 401 branch later replaces the main page.
            HttpResponseMessage response = await client.GetAsync(serviceUrl, cts.Token).ConfigureAwait(true);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var fulltextstrring = await response.Content.ReadAsStringAsync();
                    // A body that fails to parse is reported to App Center Crashes and becomes
                    // default(T) rather than an exception.
                    return JsonConvert.DeserializeObject<T>(fulltextstrring);
                }
                catch(Exception ex)
                {
                    Crashes.TrackError(ex);
                    return default(T);
                }
            }
            else
            {
                // On a 401 the session is cleared and the login page is shown, and the body is
                // still parsed below.
                if ((int)response.StatusCode == 401)
                {
                    Helpers.Settings.LogOff();
                    Xamarin.Forms.Application.Current.MainPage = new Views.LoginPage();
                }
                try
                {
                    string fulltextstring = await response.Content.ReadAsStringAsync();
                    // Error-status bodies are parsed as T too. A caller can therefore get an
                    // object whose own flag, such as the success check in CarService, tells it the
                    // call failed.
                    return JsonConvert.DeserializeObject<T>(fulltextstring);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    return default(T);
                }
            }
        }

        public async Task<List<T>> GetAll(string serviceUrl)
        {
            // Offline or unknown connectivity yields null here, not an empty list.
            if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                Helpers.ToastDialogsHelper.ShowDialog("Sin conexión", "Verifique su conexión a internet y vuelta a intentarlo más tarde");
                return null;
            }

            // Unlike Get, no cancellation token is passed, and failures of the request also
            // propagate to the caller.
            HttpResponseMessage response = await client.GetAsync(serviceUrl);
            if (response.IsSuccessStatusCode)
            {
                String fulltextstrring = await response.Content.ReadAsStringAsync();

                try
                {
                    // The body must be a JSON array. Anything else is reported to Crashes, written
                    // to the console and rethrown.
                    return JsonConvert.DeserializeObject<List<T>>(fulltextstrring);
                }
                catch(Exception ex)
                {
                    Crashes.TrackError(ex);
                    Console.Write(ex.Message);
                    throw;
                }
            }
            else
            {
                if ((int)response.StatusCode == 401)
                {
                    Helpers.Settings.LogOff();
                    Xamarin.Forms.Application.Current.MainPage = new Views.LoginPage();
                }
                // Any non-success status, including a 401 after the logoff, returns null.
                return null;
            }
        }

        public async Task<T> Post(string serviceUrl, object obj)
        {
            // The try spans the whole request, so network failures, timeouts and parse errors all
            // end in Crashes.TrackError and default(T).
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    Helpers.ToastDialogsHelper.ShowDialog("Sin conexión", "Verifique su conexión a internet y vuelta a intentarlo más tarde");
                    return default(T);
                }

                // obj is serialized with default Newtonsoft settings, so an anonymous object such
                // as new { washerId = x } becomes {"washerId": x}.
                string ser = JsonConvert.SerializeObject(obj);

                HttpResponseMessage response = await client.PostAsync(serviceUrl, new StringContent(ser, Encoding.UTF8, "application/json"));
                
                if (response.IsSuccessStatusCode)
                {
                    string fulltextstrring = await response.Content.ReadAsStringAsync();
                    T responseObject = JsonConvert.DeserializeObject<T>(fulltextstrring);
                    return responseObject;
                }
                else
                {
                    // A non-success status, whether 401 or not, falls through to default(T), and
                    // its body is never read.
                    if ((int)response.StatusCode == 401)
                    {
                        Helpers.Settings.LogOff();
                        Xamarin.Forms.Application.Current.MainPage = new Views.LoginPage();
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return default(T);
        }

        public async Task<T> Put(string serviceUrl, object obj)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                Helpers.ToastDialogsHelper.ShowDialog("Sin conexión", "Verifique su conexión a internet y vuelta a intentarlo más tarde");
                return default(T);
            }

            // The header changes land on the shared static client and so also affect later Get and
            // Post calls for this T. Its timeout cannot change once it has sent, so the 30 seconds
            // bound this request alone.
            client.DefaultRequestHeaders.Accept.Clear();
            // When the 30 seconds run out, PutAsync throws an OperationCanceledException. Put has
            // no try, so that exception reaches the caller.
            var cts = new CancellationTokenSource(new TimeSpan(0, 0, 30));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string ser = JsonConvert.SerializeObject(obj);

            HttpResponseMessage response = await client.PutAsync(serviceUrl, new StringContent(ser, Encoding.UTF8, "application/json"), cts.Token);

            if (response.IsSuccessStatusCode)
            {
                String fulltextstrring = await response.Content.ReadAsStringAsync();
                T responseObject = JsonConvert.DeserializeObject<T>(fulltextstrring);
                return responseObject;
            }

            // Any error status returns default(T), with no 401 handling and without reading the
            // body.
            return default(T);
        }

        public async Task<T> Delete(string serviceUrl)
        {
            // This local client hides the static field, so Delete's headers and 30-second timeout
            // affect no other call. The using block disposes it even on the early offline return.
            using (var client = new HttpClient())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    Helpers.ToastDialogsHelper.ShowDialog("Sin conexión", "Verifique su conexión a internet y vuelta a intentarlo más tarde");
                    return default(T);
                }

                client.DefaultRequestHeaders.Accept.Clear();
                client.Timeout = new TimeSpan(0, 0, 30);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Request failures propagate from here, and a 401 only yields default(T).
                HttpResponseMessage response = await client.DeleteAsync(serviceUrl);

                if (response.IsSuccessStatusCode)
                {
                    String fulltextstrring = await response.Content.ReadAsStringAsync();
                    T responseObject = JsonConvert.DeserializeObject<T>(fulltextstrring);
                    return responseObject;
                }
                return default(T);
            }
        }

        /// <summary>
        /// model is serialized as a JSON array and sent with the application/json-patch+json
        /// content type. For example, a list of two operation objects becomes [{...},{...}].
        /// </summary>
        public async Task<T> Patch(string serviceUrl, List<object> model)   
        {
            using (var client = new HttpClient())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
                {
                    Helpers.ToastDialogsHelper.ShowDialog("Sin conexión", "Verifique su conexión a internet y vuelta a intentarlo más tarde");
                    return default(T);
                }

                // The PATCH method is built from its name, and the request is sent through
                // SendAsync as a hand-built HttpRequestMessage.
                var httpMethod = new HttpMethod("PATCH");
                // The Accept header is cleared and, unlike in Delete, not set again, so this
                // request carries no Accept header of its own.
                client.DefaultRequestHeaders.Accept.Clear();
                client.Timeout = new TimeSpan(0, 0, 30);
                var json = JsonConvert.SerializeObject(model);
                    var content = new StringContent(json, Encoding.UTF8, "application/json-patch+json");
                var request = new HttpRequestMessage(httpMethod, serviceUrl) { Content = content };

                var response = await client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    String fulltextstrring = await response.Content.ReadAsStringAsync();
                    T responseObject = JsonConvert.DeserializeObject<T>(fulltextstrring);
                    return responseObject;
                }
                else
                {
                    // A 401 logs off and shows the login page; every non-success status then
                    // returns default(T).
                    if ((int)response.StatusCode == 401)
                    {
                        Helpers.Settings.LogOff();
                        Xamarin.Forms.Application.Current.MainPage = new Views.LoginPage();
                    }
                }
                return default(T);
            }
        }
    }

    /// <summary>
    /// Builds each request address as a string. Backend paths are appended to UrlBase, and every
    /// address passes through Host.
    /// </summary>
    public static class ServiceUrls
    {
        #region Maps

        static string UrlBase()
        {
            return Host("https://us-central1-carwash-backend.example/api/");
        }

        // APPCLIENT_WASH_URL (e.g. http://localhost:7802/) takes the place of an address's scheme and host.
        static string Host(string url) { var h = Environment.GetEnvironmentVariable("APPCLIENT_WASH_URL"); return string.IsNullOrEmpty(h) ? url : h.TrimEnd('/') + url.Substring(url.IndexOf('/', 8)); }

        static string directionsServiceBaseUrl()
        {
            // The same swap applies to the directions address, which keeps its
            // /maps/api/directions/json path.
            return Host("https://maps.googleapis.com/maps/api/directions/json");
        }

        public static string GetPath(double startlat, double startlng, double endlat, double endlng, string apikey)
        {

            // Format uses the current culture, so any comma decimal separator is replaced. In such
            // a culture, 10,25 becomes 10.25 in the origin or destination.
            var startinitialLat = String.Format("{0}", startlat).Replace(",", ".");
            var startinitialLng = String.Format("{0}", startlng).Replace(",", ".");
            var endFinalLat = String.Format("{0}", endlat).Replace(",", ".");
            var endFinalLng = String.Format("{0}", endlng).Replace(",", ".");

            var url = $"{directionsServiceBaseUrl()}?origin={startinitialLat},{startinitialLng}&destination={endFinalLat},{endFinalLng}&key={apikey}";
            return url;
        }
        #endregion

        public static string CreateOrder()
        {
            return UrlBase() + "create_order";
        }

        public static string GetOrderinfo(string orderId)
        {
            // orderId is inserted as a path segment, so order 42 gives .../order/42/detail.
            // CancelOrder, AnnulOrder, GetPaymentStatus, OnCashConfirm and WasherQualification
            // follow the same order/{id}/... pattern.
            return UrlBase() + "order/"+ orderId+"/detail";
        }

        public static string CancelOrder(string orderId)
        {
            return UrlBase() + "order/"+ orderId + "/cancel_order";
        }
        public static string AnnulOrder(string orderId)
        {
            return UrlBase() + "order/" + orderId + "/annul_order";
        }

        public static string GetPaymentStatus(string orderId)
        {
            return UrlBase() + "order/" + orderId + "/get_payment_status";
        }

        public static string OnCashConfirm(string orderId)
        {
            return UrlBase() + "order/" + orderId + "/payment/confirmCash";
        }

        public static string InsideRange(string lat, string lon)
        {
            return UrlBase() + "inside_range?latitude="+lat+"&longitude="+lon;
        }
        public static string UserInfo(string uuid)
        {
            return UrlBase() + "userinfo/"+ uuid;
        }

        public static string UserCars(string uuid)
        {
            return UrlBase() + "userinfo/" + uuid+"/cars";
        }
        public static string UserAddCar(string uuid)
        {
            return UrlBase() + "userinfo/" + uuid + "/add_car";
        }
        public static string UserDeleteCar(string uuid, string carId)
        {
            return UrlBase() + "userinfo/" + uuid + "/car/"+ carId;
        }

        public static string UserAddress(string uuid)
        {
            return UrlBase() + "userinfo/" + uuid + "/address";
        }
        public static string UserAddAddress(string uuid)
        {
            return UrlBase() + "userinfo/" + uuid + "/add_address";
        }
        public static string UserDeleteAddress(string uuid, string addressId)
        {
            return UrlBase() + "userinfo/" + uuid + "/address/" + addressId;
        }
        public static string RegisterNewUser(string uuid)
        {
            return UrlBase() + "register_user/c/" + uuid;
        }

        public static string UserDeviceToken(string uuid)
        {
            return UrlBase() + "push_token";
        }

        public static string CarType()
        {
            return UrlBase() + "car_info/type";
        }

        public static string CarBrands(string searchText, int page, int pageSize)
        {
            return UrlBase() + "car_info/brand?searchText="+searchText+"&page="+page+"&size="+pageSize;
        }

        public static string CarModelByBrandId(string brandId, string searchText, int page, int pageSize)
        {
            return UrlBase() + "car_info/brand/" + brandId + "/model?searchText="+searchText+"&page="+page+"&size="+pageSize;
        }

        public static string GetServicesByCategoryId(string categoryId)
        {
            return UrlBase() + "services?categoryId="+categoryId;
        }

        //GetMyServices
        public static string GetMyServices(string uuid, int page, int timezoneOffset)
        {
            return UrlBase() + "userinfo/" + uuid + "/orders?page="+ page + "&timezoneOffset="+ timezoneOffset;
        }
        //GetNextCloserService
        public static string GetNextCloserService(string uuid, int page, int timezoneOffset)
        {
            // Same as GetMyServices, with the nextCloser segment added after orders.
            return UrlBase() + "userinfo/" + uuid + "/orders/nextCloser?page=" + page+"&timezoneOffset="+ timezoneOffset;
        }

        public static string ServicePhotos(string uid, string oid)
        {
            return UrlBase() + "userinfo/"+uid+"/orders/"+oid+"/servicePhotos";
        }

        public static string GetServerTime()
        {
            return UrlBase() + "ServerTime";
        }

        public static string GetWashergeo(string uid)
        {
            return UrlBase() + "washer/"+uid+"/getGeo";
        }

        public static string GetPolygon()
        {
            return UrlBase() + "region/get_info";
        }

        public static string GetAddressFromPlaceID(string uid)
        {
            return Host("https://maps.googleapis.com/maps/api/place/details/json?placeid="+uid+"&key=YOUR_GOOGLE_MAPS_API_KEY");
        }

        public static string PlacesAutocomplete(string input)
        {
            // Only this address escapes its input: Uri.EscapeDataString turns "main st" into
            // "main%20st".
            return Host("https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + Uri.EscapeDataString(input) + "&key=YOUR_GOOGLE_MAPS_API_KEY");
        }


        public static string WasherQualification(string orderId)
        {
            return UrlBase() + "order/"+ orderId + "/washer_qualification";
        }
        
        public static string WasherAvailability()
        {
            return UrlBase() + "washer/availability";
        }

    }
}
