/*
 * Fetches a washer's geo data by id and asks the backend about washer availability for a posted
 * geo object. Each call goes through a new ServiceContext and returns the parsed
 * ServiceRequest<T>, or null when it falls back to default.
 */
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

        public async Task<ServiceRequest<T>> GetWasher<T>(string washerId)
        {
            var ctx = new ServiceContext<ServiceRequest<T>>();

            var response = await ctx.Get(ServiceUrls.GetWashergeo(washerId));
            return response;
        }

        public async Task<ServiceRequest<T>> WasherAvailability<T>(object geo)
        {
            var ctx = new ServiceContext<ServiceRequest<T>>();

            var response = await ctx.Post(ServiceUrls.WasherAvailability(), geo);
            return response;
        }
    }
}
