/*
 * Code-behind for a page where the user picks one car service from a list. Each row's switch sets
 * or clears viewModel.ServiceSelected, and each row's image button opens a detail popup chosen by
 * the row's ServiceName text. Switch_Toggled also records in interiorSelected whether the chosen
 * service is "Interior". GoToNext reads that flag to push either ServiceReviewPage or
 * ExtraServicePage, so the switch must be handled before Next is tapped for the right page to
 * open.
 */
using AppClient.Models;
using AppClient.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicePage : ContentPage
    {
        ServiceCarViewModel viewModel;
        /// <summary>
        /// Starts false, so with nothing chosen, Next goes to ExtraServicePage.
        /// </summary>
        bool interiorSelected = false;
        public ServicePage()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // The field keeps the same instance the bindings use, so the handlers read the
            // ServiceSelected the page shows.
            BindingContext = viewModel = new ServiceCarViewModel();
        }

        async void GoToNext(object sender, EventArgs e)
        {
            if (interiorSelected)
            {
                await Navigation.PushAsync(new ServiceReviewPage());
            }
            else
            {
                await Navigation.PushAsync(new ExtraServicePage());
            }
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection at once means a tapped row never stays highlighted.
            ServiceListView.SelectedItem = null;
        }

        async void ImageButton_Clicked(object sender, EventArgs e)
        {
            var currentButton = (ImageButton)sender;
            // Each row's controls carry that row's CategoryServicePrice; a control without one is
            // ignored.
            if (currentButton.BindingContext != null)
            {
                var c = (CategoryServicePrice)currentButton.BindingContext;
                // The names must match exactly, case included; any other name falls to default and
                // opens nothing.
                switch (c.ServiceName)
                {
                    case "Exterior e Interior":
                        await PopupNavigation.Instance.PushAsync(new ExteriorInteriorServicesPopupPage());
                        break;
                    case "Exterior":
                        await PopupNavigation.Instance.PushAsync(new ExteriorServicePage());
                        break;
                    case "Interior":
                        await PopupNavigation.Instance.PushAsync(new InteriorServicePopupPage());
                        break;
                    default:
                        break;
                }
            }
        }

        void Switch_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            Xamarin.Forms.Switch s = (Xamarin.Forms.Switch)sender;

            if (s.BindingContext != null)
            {
                var c = (CategoryServicePrice)s.BindingContext;


                // Only one choice is held. Turning the chosen row's switch off clears it, and
                // turning it on again reassigns it. Toggling another row's switch leaves the
                // choice as it is. Every case here ends in ResetSelecteds and returns, skipping
                // the check at the bottom.
                if (viewModel.ServiceSelected != null)
                {
                    if (c.Id == viewModel.ServiceSelected.Id)
                    {
                        if (!s.IsToggled)
                        {
                            viewModel.ServiceSelected = null;
                        }
                        else
                        {
                            viewModel.ServiceSelected = c;

                            // Same check as for a first choice, done only when the chosen row's
                            // switch is turned back on.
                            if (viewModel.ServiceSelected.ServiceName == "Interior")
                            {
                                interiorSelected = true;
                                AppClient.Helpers.Settings.Extra = false;
                            }
                            else
                            {
                                interiorSelected = false;
                            }
                        }
                    }

                    viewModel.ResetSelecteds();
                    return;
                }
                else
                {
                    // With no earlier choice, this row becomes the choice and goes on to the
                    // interior check.
                    viewModel.ServiceSelected = c;
                }

                // For example, choosing "Interior" sets the flag true, so Next pushes
                // ServiceReviewPage; choosing "Exterior" sets it false, so Next pushes
                // ExtraServicePage.
                if (viewModel.ServiceSelected.ServiceName == "Interior")
                {
                    interiorSelected = true;
                    // As above: the review follows directly, so no earlier extras flag stays.
                    AppClient.Helpers.Settings.Extra = false;
                }
                else
                {
                    interiorSelected = false;
                }
            }
        }
    }
}
