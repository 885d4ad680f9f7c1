/*
 * Shows a side menu as a popup over MainPage, listing fixed entries; choosing one either stacks a
 * submenu popup or closes the menu and asks MainPage to navigate by the entry's id.
 * MainPage.IsPresented is kept in step with the popup: set true on appearing and false before each
 * pop. The share and log-off buttons also close the popup first, then share an invitation text or
 * clear stored settings and swap in the login page.
 */
using System;
using System.Collections.Generic;
using AppClient.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;
using System.Threading.Tasks;
using AppClient.Helpers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PopupNavigation = Rg.Plugins.Popup.Services.PopupNavigation;
using Application = Xamarin.Forms.Application;

namespace AppClient.Views
{
    public partial class MenuPage : PopupPage
    {
        /// <summary>
        /// Backing list for ListViewMenu; every item's selected flag starts true and only the most
        /// recently chosen one is set false.
        /// </summary>
        List<HomeMenuItem> menuItems;
        /// <summary>
        /// Index of the last chosen entry; starting at 0 means the first selection resets item 0's
        /// flag to true before flagging the new one.
        /// </summary>
        int selected;

        /// <summary>
        /// The cast yields null when the main page is not a MainPage, so the IsPresented and
        /// navigation calls below rely on it being one.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            versionLabel.Text = "v" + AppInfo.VersionString;

            menuItems = new List<HomeMenuItem>()
            {
                new HomeMenuItem { Id = MenuItemType.WashRequest, Title = "Solicitar Lavado", Icon = "request", selected = true },
                new HomeMenuItem { Id = MenuItemType.Profile, Title = "Mi Perfil", Icon = "profile", selected = true },
                new HomeMenuItem { Id = MenuItemType.MyCars, Title = "Mis Autos", Icon = "cars", selected = true },
                new HomeMenuItem { Id = MenuItemType.MyAddress, Title = "Mis Direcciones", Icon = "address", selected = true },
                new HomeMenuItem { Id = MenuItemType.MyServices, Title = "Mis Servicios", Icon = "services", selected = true },
                new HomeMenuItem { Id = MenuItemType.Pricing, Title = "Tarifas", Icon = "pricing", selected = true },
                new HomeMenuItem { Id = MenuItemType.MoreInformation, Title = "Más Información", Icon = "information", selected = true }
            };

            selected = 0;

            ListViewMenu.ItemsSource = menuItems;
            ListViewMenu.SelectedItem = null;

            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // Setting SelectedItem to null raises ItemSelected with a null item; this return
                // ignores that event.
                if (e.SelectedItem == null)
                    return;

                // Example: choosing Profile (index 1) and then MyCars (index 2) sets item 1's flag
                // back to true and item 2's to false.
                menuItems[selected].selected = true;
                selected = e.SelectedItemIndex;
                menuItems[selected].selected = false;


                // The enum value is passed to MainPage.NavigateFromMenu as an int.
                int id = (int)((HomeMenuItem)e.SelectedItem).Id;

                // MoreInformation opens the submenu as a second popup on top of this one, so the menu
                // stays open underneath; any other id closes the menu before MainPage navigates.
                if (id == (int)MenuItemType.MoreInformation)
                {
                    await PopupNavigation.Instance.PushAsync(new SubMenuPage(), true);
                }
                else
                {
                    await ClosePopup();
                    await RootPage.NavigateFromMenu(id);
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            RootPage.IsPresented = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // The base result is ignored so the press is always handled here.
            base.OnBackButtonPressed();
            
            // The close runs on the main thread without being awaited; returning true tells the
            // platform the back press is handled, so the app does not leave the page.
            Device.BeginInvokeOnMainThread(async () => { await ClosePopup(); });
            
            return true;
        }

        async void btn_close(object sender, EventArgs e)
        {
            // Clears the flag first so MainPage stops reporting the menu as open before the pop
            // finishes.
            RootPage.IsPresented = false;
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async Task ClosePopup()
        {
            RootPage.IsPresented = false;
            await PopupNavigation.Instance.PopAsync(true);
        }

        async void btn_share(object sender, EventArgs e)
        {
            await ClosePopup();

            // Clearing the selection lets a later tap on the same entry raise ItemSelected again.
            ListViewMenu.SelectedItem = null;

            // The message embeds the stored user name from Settings.
            var shareRequest = new ShareTextRequest { 
                Text = "¿Quieres tener tu auto limpio? " + Settings.UserName + " quiere que conozcas EvmeTra App, la aplicación para solicitar el lavado ecológico de tu auto a domicilio. Conoce más en https://www.evmetra.example",
                Title = "Compartir" 
            };
            await Share.RequestAsync(shareRequest);
        }

        async void Button_Clicked_2(object sender, EventArgs e)
        {
            await ClosePopup();
            // Session and request data are cleared only after the popup has closed.
            Settings.LogOff();
            Settings.ClearRequestData();

            // Pops only when the stack has pages, then replaces the whole main page so MainPage
            // and its menu are dropped.
            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.PopToRootAsync();
            }

            Application.Current.MainPage = new LoginPage();
        }
    }
}
