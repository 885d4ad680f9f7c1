/*
 * Serves as the app's root master-detail screen, swapping the detail area for the screen that
 * matches a menu id. The constructor seeds the page map with the XAML-defined detail under id 0
 * and subscribes to master open and close changes. Each time the master opens, a MenuPage popup is
 * pushed. NavigateFromMenu builds a dark-barred NavigationPage for each screen item, opens the
 * system share sheet for Share, and closes the master once the detail has changed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Only the constructor adds to this map, and it adds entry 0. NavigateFromMenu therefore
        /// does nothing at all for id 0 and checks the switch for every other id.
        /// </summary>
        private Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();

            // In portrait orientation the master is shown split beside the detail rather than
            // sliding over it.
            MasterBehavior = MasterBehavior.SplitOnPortrait;

            // The cast throws InvalidCastException if the XAML detail is not a NavigationPage.
            MenuPages.Add(0, (NavigationPage)Detail);

            IsPresentedChanged += OnPresentedChanged;
        }

        private void OnPresentedChanged(object sender, EventArgs e)
        {
            if (this.IsPresented)
            {
                // The push runs on a thread-pool task that is not awaited, so the handler returns
                // before the popup appears. Closing the master does not pop anything here.
                Task.Run(async() => await PopupNavigation.Instance.PushAsync(new MenuPage(), true));
            }
        }

        private async void CloseAllPopup()
        {
            // Removes every popup on the stack, including any MenuPage pushed when the master
            // opened.
            await PopupNavigation.Instance.PopAllAsync();
        }

        /// <summary>
        /// The id is a MenuItemType value cast to int. An id missing from MenuPages gets a fresh
        /// NavigationPage on every call; an id that builds no screen keeps the current one.
        /// </summary>
        public async Task NavigateFromMenu (int id)
        {
            // This stays null for Share, RateUs, Settings, unknown ids and any id already in the
            // map, so the closing block leaves Detail unchanged.
            Page newPage = null;

            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)MenuItemType.NewWashRequest:
                        newPage = new NavigationPage(new WashRequestPage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.MyAccount:
                        newPage = new NavigationPage(new MyProfilePage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.MyCars:
                        newPage = new NavigationPage(new MyCarsPage())
                        {
                             BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.MyServices:
                        newPage = new NavigationPage(new MyServicesPage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.MyAddresses:
                        newPage = new NavigationPage(new MyAddressPage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.HowWeWash:
                        newPage = new NavigationPage(new HowWeWashPage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.ServiceCoverage:
                        newPage = new NavigationPage(new CoveragePage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.Pricing:
                        newPage = new NavigationPage(new PricingPage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.TermsOfSecurity:
                        newPage = new NavigationPage(new TOSPage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.FAQs:
                        newPage = new NavigationPage(new FAQPage())
                        {
                            BarBackgroundColor = Color.FromHex ("#2d2d2d"),
                        };
                        break;
                    case (int)MenuItemType.Share:
                        // The master is hidden here because newPage stays null, so the closing
                        // step at the end of the method is skipped for Share.
                        IsPresented = false;
                        // The message reads Settings.UserName at the moment of the call. The
                        // method then waits for the platform share sheet to return.
                        await Share.RequestAsync(new ShareTextRequest { Text = "¿Quieres tener tu auto limpio? " + Settings.UserName + " quiere que conozcas EvmeTra App, la aplicación para solicitar el lavado ecológico de tu auto a domicilio. Conoce más en https://www.evmetra.example", Title = "Compartir" });
                        break;
                    case (int)MenuItemType.RateUs:
                        break;
                    case (int)MenuItemType.Settings:
                        break;
                }
            }


            // Each built page is a new instance, so for any non-null page the inequality is true
            // and Detail is replaced.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android only, there is a 100 ms wait between swapping the detail and
                    // hiding the master. Other platforms hide the master immediately.
                    await Task.Delay(100);
                }

                IsPresented = false;
            }
        }
    }
}
