/*
 * Shows a popup for picking a car from a list bound to a SelectCarPopupViewModel. Tapping a row
 * stores and marks that car in the view model. One button closes the popup and opens
 * CategoryCarPage, another saves any selection and closes, and a background tap just closes. Every
 * exit path goes through OnClose.
 */
using System;
using System.Threading.Tasks;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCarPopupPage : PopupPage
    {
        private SelectCarPopupViewModel _viewModel;

        public SelectCarPopupPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // The field and BindingContext share one instance, so changes made by the handlers
            // show in the bound view.
            BindingContext = _viewModel = new SelectCarPopupViewModel();
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var car = (CarModel)e.SelectedItem;
            _viewModel.SelectedCar = car;
            // A null selected item skips marking.
            if (_viewModel.SelectedCar != null)
            {
                _viewModel.SelectedCar.radio_selected = true;
                _viewModel.ResetSelecteds();
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // The popup is closed first, so the pushed page is not shown under it.
            await OnClose();
            await NavigationHelper.PushPage(new CategoryCarPage(), true);
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            if (_viewModel.SelectedCar != null)
            {
                // With no row picked, nothing is saved, but the popup still closes.
                _viewModel.SaveSelected();
            }
            await OnClose();
        }

        private async void PopupPage_BackgroundClicked(object sender, EventArgs e)
        {
            await OnClose();
        }

        private async Task OnClose()
        {
            // Pops only when a popup is on the stack.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            // Short pause after popping, before callers go on, such as pushing the next page.
            await Task.Delay(16);
        }
    }
}
