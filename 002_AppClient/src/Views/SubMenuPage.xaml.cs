/*
 * Shows a popup menu of four fixed entries and turns the chosen entry into an action. Support
 * opens a WhatsApp link, MoreInformation does nothing, and any other entry closes every popup and
 * passes its numeric id to the app's MainPage for navigation. Separate handlers go back one popup,
 * share through the same routing, or log off and return to the login page.
 */
using System;
using System.Collections.Generic;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.ViewModels;
using FFImageLoading.Forms;
using Plugin.CurrentActivity;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubMenuPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        List<HomeMenuItem> menuItems;
        private int selected;

        /// <summary>
        /// Evaluated on every access, so it follows the current main page; the as-cast yields null
        /// when the main page is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public SubMenuPage()
        {
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            versionLabel.Text = "v" + AppInfo.VersionString;

            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = MenuItemType.Coverage, Title="Cobertura" , Icon="coverage" },
                new HomeMenuItem {Id = MenuItemType.Faq, Title="Preguntas Frecuentes", Icon="faq" },
                new HomeMenuItem {Id = MenuItemType.Wasap, Title="Soporte", Icon="wasap" },
                new HomeMenuItem {Id = MenuItemType.TOS, Title="Términos y Condiciones", Icon="tos" },
            };

            selected = 0;
            ListViewMenu.ItemsSource = menuItems;
            // The first item is preselected before the handler below is attached, so opening the
            // menu does not navigate to Coverage.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // A null selection means the selection was cleared; returning here skips the cast
                // on the next line.
                if (e.SelectedItem == null)
                    return;

                var id = (int)((HomeMenuItem)e.SelectedItem).Id;

                switch (id)
                {
                    case (int)MenuItemType.Wasap://Whatsapp
                        Device.OpenUri(new Uri("whatsapp://send?phone=+56900000000"));
                        break;
                    case (int)MenuItemType.MoreInformation:
                        break;
                    default:
                        // This call is not awaited, so popups begin closing while navigation
                        // starts.
                        CloseAllPopup();
                        await RootPage.NavigateFromMenu(id);
                        break;
                }
            };
        }

        /// <summary>
        /// Being async void, callers cannot await it or observe its failures.
        /// </summary>
        private async void CloseAllPopup()
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        private async void btn_back(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            CloseAllPopup();
            // The session is cleared before the login page is shown.
            Settings.LogOff();
            Settings.ClearRequestData();

            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopToRootAsync();
            }
            // Replacing MainPage discards whatever navigation stack the previous page held.
            Xamarin.Forms.Application.Current.MainPage = new LoginPage();
        }

        private async void btn_share(object sender, EventArgs e)
        {
            CloseAllPopup();
            // Sharing goes through the same menu routing as the list.
            await RootPage.NavigateFromMenu((int)MenuItemType.Share);
        }
    }
}
