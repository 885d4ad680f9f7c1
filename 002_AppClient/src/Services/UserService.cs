/*
 * Wraps calls for user accounts, cars, addresses, orders and server time, creating a fresh
 * ServiceContext for each call. The generic reads return the parsed object as is, which is null
 * when Get falls back to default. Most writes reduce the outcome to a bool. Settings.ClientId
 * identifies the user for the profile update and the device token registration; the other methods
 * take the user id as a parameter.
 */
using AppClient.Helpers;
using AppClient.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace AppClient.Services
{
    public class UserService
    {
        public UserService()
        {

        }

        public async Task<UserModel> UserInfo(string uuid)
        {
            var ctx = new ServiceContext<UserRequestResponseModel>();

            var response = await ctx.Get(ServiceUrls.UserInfo(uuid));
            if ( response !=null && response.success)
            {
                return response.data;
            }
            // On failure the caller still gets a UserModel, holding only the requested uuid as
            // _id.
            return new UserModel { _id = uuid };
        }

        public async Task<bool> UpdateUser(UserModel user)
        {
            var ctx = new ServiceContext<RequestResponseModel>();
            var response = await ctx.Post(ServiceUrls.UserInfo(Settings.ClientId), user);
            // Post gives null offline, on an error status or on an exception.
            return response != null && response.success;
        }

        public async Task<UserModel> RegisterNewUser(UserModel user)
        {
            var ctx = new ServiceContext<UserRequestResponseModel>();
            // A null response gives an empty UserModel. A parsed response passes its data through,
            // which may be null if the body had none.
            var response = await ctx.Post(ServiceUrls.RegisterNewUser(user._id), user);
            var userModelResponse = response != null ? response.data : new UserModel();
            return userModelResponse;
        }

        /// <summary>
        /// This method is async void, so callers cannot await it; Post already turns its own
        /// failures into null.
        /// </summary>
        public async void RegisterDevice(string _token)
        {
            var ctx = new ServiceContext<RequestResponseModel>();
            var response = await ctx.Post(ServiceUrls.UserDeviceToken(Settings.ClientId), new { _token = _token, cuid = Settings.ClientId });
            if (response != null && response.success)
            {

            }
        }
        #region  Cars

        /// <summary>
        /// T is the element type inside ServiceRequest. Offline or unparsable responses come back
        /// as null, while error-status bodies come back as parsed objects.
        /// </summary>
        public async Task<ServiceRequest<T>> GetMyCars<T>(string userId)
        {
            var ctx = new ServiceContext<ServiceRequest<T>>();

            var response = await ctx.Get(ServiceUrls.UserCars(userId));
            return response;
        }

        public async Task<bool> SaveMyCar(string userId, CarModel model)
        {
            var ctx = new ServiceContext<CarModel>();

            var response = await ctx.Post(ServiceUrls.UserAddCar(userId), model);
            // Any body that parses into a CarModel counts as success, whatever its contents.
            return response != null ? true : false;
        }

        public async Task<bool> DeleteMyCar(string userId, string carId)
        {
            var ctx = new ServiceContext<CarModel>();

            // Delete returns null offline or on an error status, so false covers those cases; a
            // request that fails outright throws instead.
            var response = await ctx.Delete(ServiceUrls.UserDeleteCar(userId, carId));
            return response != null ? true : false;
        }

        public async Task<MyServiceRequest<T>> MyServices<T>(string userId, int page, int timezoneOffset)
        {
            var ctx = new ServiceContext<MyServiceRequest<T>>();

            // page and timezoneOffset go straight into the query string built by GetMyServices.
            var response = await ctx.Get(ServiceUrls.GetMyServices(userId, page, timezoneOffset));
            return response;
        }

        #endregion

        #region Address

        public async Task<ServiceRequest<T>> GetMyAddress<T>(string userId)
        {
            var ctx = new ServiceContext<ServiceRequest<T>>();

            var response = await ctx.Get(ServiceUrls.UserAddress(userId));
            return response;
        }

        public async Task<bool> SaveMyAddress(string userId, AddressModel model)
        {
            var ctx = new ServiceContext<AddressModel>();

            var response = await ctx.Post(ServiceUrls.UserAddAddress(userId), model);
            return response != null ? true : false;
        }

        public async Task<bool> DeleteMyAddress(string userId, string addressId)
        {
            // The response is parsed as CarModel here too; only whether it is null matters to the
            // result.
            var ctx = new ServiceContext<CarModel>();

            var response = await ctx.Delete(ServiceUrls.UserDeleteAddress(userId, addressId));
            return response != null ? true : false;
        }

        public async Task<MyServiceRequest<T>> MyServicePhotos<T>(string userId, string orderId)
        {
            var ctx = new ServiceContext<MyServiceRequest<T>>();

            var response = await ctx.Get(ServiceUrls.ServicePhotos(userId, orderId));
            return response;
        }

        public async Task<MyServiceRequest<T>> GetTime<T>()
        {
            var ctx = new ServiceContext<MyServiceRequest<T>>();

            var response = await ctx.Get(ServiceUrls.GetServerTime());
            return response;
        }

        #endregion

        public async Task<MyServiceRequest<T>> GetNextCloserService<T>(string userId, int page, int timezoneOffset)
        {
            var ctx = new ServiceContext<MyServiceRequest<T>>();

            // Uses the same paging and offset handling as MyServices, against the nextCloser path.
            var response = await ctx.Get(ServiceUrls.GetNextCloserService(userId, page, timezoneOffset));
            return response;
        }

    }
}
