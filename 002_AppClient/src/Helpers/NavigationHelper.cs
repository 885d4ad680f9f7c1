/*
 * Static helpers that drive navigation in a master-detail shell reached through
 * Application.Current.MainPage. Some methods replace the detail area with a new navigation stack
 * rooted at a chosen page, and others push onto the current detail stack or pop every modal. The
 * two async checks read the order id and wash status from Settings, fetch the order and then the
 * washer from the service, and store the washer's details back in Settings. They then show the
 * washer map or a popup, skipping the push when that page is already on top.
 */
using AppClient.Services;
using AppClient.Views;
using Rg.Plugins.Popup.Services;
using Plugin.Settings;
using Xamarin.Forms;
using System.Linq;

namespace AppClient.Helpers
{
    using System;
    using System.Threading.Tasks;
    using AppClient.Models;
    public static class NavigationHelper
    {
        /// <summary>
        /// Replaces the detail with a fresh NavigationPage, so the previous detail's back stack is
        /// dropped; the cast expects the root page to be AppClient.Views.MainPage.
        /// </summary>
        public static void GoToServiceReviewPage()
        {
            AppClient.Views.MainPage mainPage = Application.Current.MainPage as AppClient.Views.MainPage;
            mainPage.Detail = new NavigationPage(new ServiceReviewPage())
            {

                BarBackgroundColor = Color.FromHex("#2d2d2d")
            };
        }

        /// <summary>
        /// Pops all modals until the last page in the navigation
        /// is reacher
        /// </summary>
        /// <returns>The UI task</returns>
        public static async Task PopModals()
        {
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                // Pops one modal at a time and awaits each pop, so the next count check sees the
                // stack after that pop; an empty stack ends the method at once.
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
        }

        

        /// <summary>
        /// Pushes inside the current detail's stack, so back navigation returns to the page below;
        /// animation is off unless the caller asks for it.
        /// </summary>
        public static async Task PushPage(Xamarin.Forms.Page page, bool animated = false)
        {
            MainPage mainPage = Application.Current.MainPage as MainPage;
            await mainPage.Detail.Navigation.PushAsync(page, animated);
        }


        public static void GotoMainPage()
        {

            MainPage mainPage = Application.Current.MainPage as MainPage;
            // Same pattern as GoToServiceReviewPage, with WashRequestPage as the new root.
            mainPage.Detail = new NavigationPage(new WashRequestPage())
            {

                BarBackgroundColor = Color.FromHex("#2d2d2d")
            };
        }

        public static void GotoMyServices()
        {
            MainPage mainPage = Application.Current.MainPage as MainPage;
            mainPage.Detail = new NavigationPage(new MyServicesPage())
            {

                BarBackgroundColor = Color.FromHex("#2d2d2d")
            };
        }

        /// <summary>
        /// Picks the screen from Settings.CurrentWashStatus: 6 to 8 shows the washer map, 9 to 10
        /// shows the detail popup, and any other value does nothing. For example, status 7
        /// refreshes washer data and pushes the map, while status 11 falls through both branches.
        /// </summary>
        public static async Task CheckAndGotoWasherDetailPage()
        {
            try
            {
                #region 6: Lavador Asignado - 7: En Ruta - 8: En Faena ##LavadorMapa##

                if (Settings.CurrentWashStatus >= 6 && Settings.CurrentWashStatus < 9)

                {
                    MasterDetailPage MainPage = Application.Current.MainPage as MasterDetailPage;

                    Page page = MainPage.Detail.Navigation.NavigationStack.LastOrDefault();

                    // Stops here so a second map is not stacked on top of one already showing.
                    if (page is WasherMapPage)
                    {
                        return;
                    }

                    // The single & evaluates both sides, but comparing a null string does not
                    // throw, so a null or empty id just skips the fetch.
                    if (Settings.OrderId != null & Settings.OrderId != "")
                    {
                        //Recuperamos Datos del Lavador
                        string url = ServiceUrls.GetOrderinfo(Settings.OrderId);

                        ServiceContext<OrderModel> serviceContext = new ServiceContext<OrderModel>();
                        // The order request yields the washer id, which the second request needs,
                        // so the two run in sequence.
                        OrderModel order = await serviceContext.Get(url);

                        // Written even when the order has no washer; the inner fetch is then
                        // skipped and the previous coordinates stay in Settings.
                        Settings.WasherId = order.washerId;
                        if (Settings.WasherId != null & Settings.WasherId != "")
                        {

                            string urlw = ServiceUrls.GetWashergeo(Settings.WasherId);
                            ServiceContext<WasherModel> serviceContextw = new ServiceContext<WasherModel>();
                            WasherModel washerGeo = await serviceContextw.Get(urlw);
                            Settings.Washerlat = washerGeo.data.geo.Latitude;
                            Settings.Washerlong = washerGeo.data.geo.Longitude;
                            Settings.WasherFullName = string.Concat(washerGeo.data.name, " ", washerGeo.data.lastname);
                            Settings.WasherUrlPicture = washerGeo.data.picture;
                        }
                    }

                    // Reached even when no order id is stored, showing whatever position the
                    // settings still hold. Checked again: another call may have pushed one meanwhile.
                    if (MainPage.Detail.Navigation.NavigationStack.LastOrDefault() is WasherMapPage)
                        return;
                    // The map is built from Settings, so it shows the freshly fetched position or,
                    // when no fetch ran, the last stored one.
                    await MainPage.Detail.Navigation.PushAsync(new WasherMapPage(Settings.Washerlat, Settings.Washerlong), true);
                }

                #endregion

                #region 9: Aprobada - 10: Rechazada ##Detalle##

                else if (Settings.CurrentWashStatus >= 9 && Settings.CurrentWashStatus < 11)
                {
                    if (PopupNavigation.Instance.PopupStack.LastOrDefault() is DetailPopupPage)
                        return;
                    await PopupNavigation.Instance.PushAsync(new DetailPopupPage(), true);
                }

                #endregion


            }
            catch (Exception ex)
            {
                // Any failure, including a null response, clears the loading indicator and says
                // that no answer came.
                ToastDialogsHelper.Loading(false);
                ToastDialogsHelper.ShowToast("No obtuvimos respuesta");
            }
        }

        /// <summary>
        /// Shows the qualification popup unless it is already on top, first refreshing the washer's
        /// name, picture and position when an order id is stored; without one the popup still opens
        /// with whatever Settings holds.
        /// </summary>
        public static async Task QualifyWasherPage()
        {
            try
            {
                #region Calificación de lavador ##QualificationPage##
                Page page = PopupNavigation.Instance.PopupStack.LastOrDefault();
            

                if (page is QualificationPage)
                {
                    return;
                }

                if (Settings.OrderId != null & Settings.OrderId != "")
                {
                    //Recuperamos Datos del Lavador
                    string url = ServiceUrls.GetOrderinfo(Settings.OrderId);
                    // The loading indicator covers only the order request; the washer request that
                    // follows runs without it.
                    ToastDialogsHelper.Loading(true);
                    ServiceContext<OrderModel> serviceContext = new ServiceContext<OrderModel>();
                    OrderModel order = await serviceContext.Get(url);
                    ToastDialogsHelper.Loading(false);
                    Settings.WasherId = order.washerId;
                    if (Settings.WasherId != null & Settings.WasherId != "")
                    {

                        string urlw = ServiceUrls.GetWashergeo(Settings.WasherId);
                        ServiceContext<WasherModel> serviceContextw = new ServiceContext<WasherModel>();
                        WasherModel washerGeo = await serviceContextw.Get(urlw);
                        Settings.Washerlat = washerGeo.data.geo.Latitude;
                        Settings.Washerlong = washerGeo.data.geo.Longitude;
                        Settings.WasherFullName = string.Concat(washerGeo.data.name, " ", washerGeo.data.lastname);
                        Settings.WasherUrlPicture = washerGeo.data.picture;
                    }
                }

                await PopupNavigation.Instance.PushAsync(new QualificationPage(), true);

                #endregion
            }
            catch (Exception ex)
            {
                // Clears the indicator in case the order request failed while it was shown; no
                // popup is pushed after a failure.
                ToastDialogsHelper.Loading(false);
                ToastDialogsHelper.ShowToast("No obtuvimos respuesta");
            }
        }
    }
}
