using System.Collections.Generic;
using System.Linq;
using AppClient.Messages;
using AppClient.Models;
using AppClient.Views;
using Xamarin.Forms;

namespace AppClient.Helpers
{
    public static class PushNotificationHelper
    {
        /// <summary>
        /// Clears the order notifications from the tray. The tray belongs to the platform head,
        /// which this build does not have (pushes arrive as messages), so there is nothing to clear.
        /// </summary>
        public static void RemoveAllNotification()
        {
        }

        /// <summary>
        /// An order update from the backend (the push's data, on the main thread): keeps the
        /// order, its washer and its payment address; a washer accepting (status 5) opens
        /// WashAcceptedPage, a payment result while paying opens its page, and any other update
        /// goes to the main page's banner ("PushOrderUpdated").
        /// </summary>
        public static async void OnMessageReceived(IDictionary<string, string> data)
        {
            string Get(string key) => data.TryGetValue(key, out var value) ? value : null;
            int status = int.Parse(Get("status"));
            int previous = Settings.CurrentWashStatus;
            bool sameOrder = Settings.OrderId == Get("orderId");

            Settings.OrderId = Get("orderId");
            Settings.CurrentWashStatus = status;
            Settings.WasherId = Get("washerId");
            Settings.WasherFullName = Get("washerName");
            Settings.WasherUrlPicture = Get("washerPicture");
            Settings.FirestorePaymentUrl = Get("paymentUrl");

            Page result = null;
            if (Get("event") == "payment" && Settings.IsInPaymentProcess)
                result = Get("payment") == "paid" ? new SuccessfullPaymentPage() : Get("payment") == "failed" ? new ErrorPaymentPage() : null;
            else if (status == 2 && Settings.IsInPaymentProcess)
                result = new PaymentCancelledPage();

            if (result != null)
            {
                await NavigationHelper.PopModals();
                (Application.Current.MainPage as MainPage).Detail = new NavigationPage(result) { BarBackgroundColor = Color.FromHex("#2d2d2d") };
            }
            else if (status == 5 && !(sameOrder && previous == 5))
            {
                if (!(Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is WashAcceptedPage))
                    await Application.Current.MainPage.Navigation.PushModalAsync(new WashAcceptedPage());
            }
            else
            {
                MessagingCenter.Send(new PushOrderStatusMessage { Status = status }, "PushOrderUpdated");
            }
        }
    }
}
