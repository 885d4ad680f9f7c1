/*
 * Shows the FAQ page and offers two tap commands that move to the service coverage or pricing
 * screens through the root MainPage's menu navigation. The page is its own binding context.
 */
using AppClient.Models;
using Rg.Plugins.Popup.Events;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQPage : ContentPage
    {
        /// <summary>
        /// This is looked up on each use, so it follows the current main page. The as-cast gives
        /// null when that page is not a MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        public ICommand TapCoverageCommand => new Command(GoToCoverage);
        public ICommand TapPricingCommand => new Command(GoToPricing);

        public FAQPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // Using the page as its own binding context lets bindings reach TapCoverageCommand and
            // TapPricingCommand.
            BindingContext = this;
        }

        async void GoToCoverage()
        {
           await RootPage.NavigateFromMenu((int)MenuItemType.ServiceCoverage);
        }

        async void GoToPricing()
        {
            await RootPage.NavigateFromMenu((int)MenuItemType.Pricing);
        }
    }
}
