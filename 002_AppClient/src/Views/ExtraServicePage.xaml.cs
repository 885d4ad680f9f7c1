/*
 * Offers up to two add-on services, showing each price from Settings and each row only when the
 * chosen service name contains "Exterior" or "Interior". The constructor clears both switches and
 * the stored extra totals. On continue, GoToNext rebuilds the extra flag, total, formatted price
 * and id list in Settings from the switches, then opens InformationCarPage.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;

using AppClient.ViewModels;
using AppClient.Views;
using AppClient.Helpers;
using AppClient.Models;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtraServicePage : ContentPage
    {
        public ExtraServicePage()
        {
            InitializeComponent();

            this.extraservice2price.Text = Settings.InteriorAddPriceStr;
            this.extraservice1price.Text = Settings.ExtraAddPriceStr;
            
            // The chained assignment sets Settings.Extra to false first, then both switches take
            // that value.
            this.extraSwitch2.IsToggled =this.extraSwitch1.IsToggled= Settings.Extra = false;

            if (Settings.ServiceName.Contains("Interior"))
            {

                this.extraservice2.IsVisible = true;
            }
            else
            {
                this.extraservice2.IsVisible = false;
            }

            if (Settings.ServiceName.Contains("Exterior"))
            {
                this.extraservice1.IsVisible = true;
            }
            else
            {
                this.extraservice1.IsVisible = false;
            }
            // These totals start empty for each new page. GoToNext clears them again before it adds
            // to them, so coming back to this page and going on counts each extra once.
            Settings.ExtraPrice = 0;
            Settings.ExtraPriceStr = "";
            Settings.ExtraServiceId = "";
            this.On<iOS>().SetUseSafeArea(true);
        }



        async void GoToNext(object sender, EventArgs e)
        {
            // Starting from zero means the switches alone decide the result, whatever an earlier
            // visit stored.
            Settings.Extra = false;
            Settings.ExtraPrice = 0;
            Settings.ExtraPriceStr = "";
            Settings.ExtraServiceId = "";
           if(extraSwitch1.IsToggled==true)
            {
                Settings.Extra = true;
                Settings.ExtraPrice = Settings.ExtraPrice + Settings.ExtraAddPrice;
                // Prices are kept in thousandths, so 25000 becomes 25.000 and shows as "$25.000".
                Settings.ExtraPriceStr ="$"+ string.Format("{0:#.000}", Convert.ToDecimal(Settings.ExtraPrice) / 1000);
                // Each chosen id is followed by a comma, so with both extras chosen the list holds
                // two ids, each ending in a comma.
                Settings.ExtraServiceId = Settings.ExtraServiceId + Settings.ExtraAddServiceId + ",";
            }
           if(extraSwitch2.IsToggled)
            {
                Settings.Extra = true;
              
                Settings.ExtraPrice = Settings.ExtraPrice + Settings.InteriorAddPrice;

                // The text is rebuilt from the running total, so when both extras are on it shows
                // their sum.
                Settings.ExtraPriceStr = "$" + string.Format("{0:#.000}", Convert.ToDecimal(Settings.ExtraPrice) / 1000);
                Settings.ExtraServiceId = Settings.ExtraServiceId + Settings.InteriorAddServiceId +",";

            }
            // Settings must be filled before the next page is pushed.
            await Navigation.PushAsync(new InformationCarPage(), true);
        }
    }
}
