/*
 * Two backend calls, each made through a new ServiceContext typed to its reply: a GET of a
 * category's services and a POST of a washer's rating for an order.
 */
using System.Threading.Tasks;
using AppClient.Models;

namespace AppClient.Services
{
    /// <summary>
    /// A category's services and the washer's rating.
    /// </summary>
    public class WashServices
    {
        public async Task<ServiceRequest<T>> GetServicesByCategoryId<T>(string categoryId)
        {
            var ctx = new ServiceContext<ServiceRequest<T>>();
            // The URL is built by ServiceUrls from the id, and the awaited reply is returned as it
            // is.
            return await ctx.Get(ServiceUrls.GetServicesByCategoryId(categoryId));
        }

        public async Task<RequestResponseModel> SendWasherQualification(string orderId, WasherQualificationModel model)
        {
            var ctx = new ServiceContext<RequestResponseModel>();
            return await ctx.Post(ServiceUrls.WasherQualification(orderId), model);
        }
    }
}
