/*
 * Creates, cancels and annuls wash orders, and checks or confirms their payment, through
 * ServiceContext. Every call except SendRequest targets the order whose id is stored in
 * Settings.OrderId. Each returns null when the underlying Get or Post falls back to default.
 */
using AppClient.Helpers;
using AppClient.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AppClient.Services
{
    public class WashRequestService
    {
        public WashRequestService()
        {
        }

        public async Task<MyServiceRequest<OrderRequestModel>> SendRequest(Order order)
        {
            var ctx = new ServiceContext<MyServiceRequest<OrderRequestModel>>();

            var response = await ctx.Post(ServiceUrls.CreateOrder(), order);
            return response;
        }

        public async Task<OrderRequestModel> CancelRequest()
        {
            var ctx = new ServiceContext<OrderRequestModel>();

            // Settings.WasherId is sent in the body as washerId.
            var response = await ctx.Post(ServiceUrls.CancelOrder(Settings.OrderId), new { washerId = Settings.WasherId });
            return response;
        }

        public async Task<OrderRequestModel> AnnulOrderRequest()
        {
            var ctx = new ServiceContext<OrderRequestModel>();

            var response = await ctx.Post(ServiceUrls.AnnulOrder(Settings.OrderId), new { washerId = Settings.WasherId });
            return response;
        }

        public async Task<PaymentStatus> GetPaymentStatus()
        {
            var ctx = new ServiceContext<PaymentStatus>();

            var response = await ctx.Get(ServiceUrls.GetPaymentStatus(Settings.OrderId));
            return response;
        }

        public async Task<object> ConfirmCashPayment()
        {
            // With T as object, Newtonsoft parses the body into a JSON token object such as
            // JObject rather than a typed model.
            var ctx = new ServiceContext<object>();

            var response = await ctx.Post(ServiceUrls.OnCashConfirm(Settings.OrderId), new { orderId = Settings.OrderId }); ;
            return response;
        }
    }
}
