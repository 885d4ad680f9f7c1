/*
 * Asks the backend whether the position stored in Settings lies inside the service range.
 */
using System;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppClient.Services
{
    public class MapsServices
    {
        public MapsServices()
        {
        }
        public async Task<bool> CheckRange()
        {
            var ctx = new ServiceContext<RangeModel>();
            // ToString follows the current culture, so a comma decimal separator becomes a dot.
            // For example, -34,6 turns into -34.6 in the query.
            var response = await ctx.Get(ServiceUrls.InsideRange(Settings.Latitude.ToString().Replace(",", "."), Settings.Longitude.ToString().Replace(",",".")));
            return response != null && response.inside_range;
        }
    }
}
