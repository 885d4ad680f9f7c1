using System.Collections.Generic;
using AppClient.Messages;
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
        /// order, its washer, when the washer arrives and its payment address; a washer
        /// accepting the order (status 5) opens WashAcceptedPage, any other update goes to the
        /// main page's banner ("PushOrderUpdated").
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
            Settings.RangeTotal = Get("arrivalWindow");

            if (status == 5 && !(sameOrder && previous == 5))
                await Application.Current.MainPage.Navigation.PushModalAsync(new WashAcceptedPage());
            else
                MessagingCenter.Send(new PushOrderStatusMessage { Status = status }, "PushOrderUpdated");
        }
    }
}
