using AppClient.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;

namespace AppClient.Services
{
    public class WasherService
    {
        public WasherService()
        {
        }

        /// <summary>
        /// The parameter is used as the washer id in the geo path.
        /// </summary>
        public async Task<ServiceRequest<T>> GetWasher<T>(string categoryId)
        {
            var ctx = new ServiceContext<ServiceRequest<T>>();

            var response = await ctx.Get(ServiceUrls.GetWashergeo(categoryId));
            return response;
        }

        /// <summary>
        /// Returns null when offline or on any non-success status, as Post swallows errors.
        /// </summary>
        public async Task<ServiceRequest<T>> WasherAvailability<T>(object geo)
        {
            var ctx = new ServiceContext<ServiceRequest<T>>();

            var response = await ctx.Post(ServiceUrls.WasherAvailability(), geo);
            return response;
        }
    }
}
