/*
 * Closes out a paid wash. Construction stops the long-running countdown task, clears the waiting
 * and payment flags, and removes all notifications. CheckPayment asks the server for the payment
 * status. On success it logs the payment event and the purchase amount with its currency, then
 * clears the stored request data.
 */
using System;
using AppClient.Helpers;
using AppClient.Messages;
using AppClient.Models;
using AppClient.Services;
using Java.Math;
using Java.Util;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class SuccessfullyPayedViewModel
    {
        private readonly WashRequestService _washService;
        public SuccessfullyPayedViewModel()
        {
            _washService = new WashRequestService();
            MessagingCenter.Send(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");
            Settings.IsInPaymentProcess = false;
            Settings.IsWaiting = false;
            PushNotificationHelper.RemoveAllNotification();
        }

        public async void CheckPayment()
        {
            PaymentStatus rs = await _washService.GetPaymentStatus();

            if (rs != null && rs.success)
            {
                App.Logger.LogEvent("fb_mobile_add_payment_info");
                // The currency code from the reply is resolved through Java's
                // Currency.GetInstance, which throws for a code it does not recognise.
                App.Logger.LogPurchase(new BigDecimal(rs.data.amount), Currency.GetInstance(rs.data.currency));
                Settings.ClearRequestData();
            }
        }
        
    }
}
