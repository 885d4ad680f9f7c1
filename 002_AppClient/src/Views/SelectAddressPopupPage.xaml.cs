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

namespace AppClient.Views {
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAddressPopupPage : PopupPage {
        
        private SelectAddressPopupViewModel _viewModel;
        
        public SelectAddressPopupPage() {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            BindingContext = _viewModel = new SelectAddressPopupViewModel();
        }
        
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            AddressListModel address = (AddressListModel)e.SelectedItem;
            _viewModel.SelectedAddress = address;
            if (_viewModel.SelectedAddress != null) {
                _viewModel.SelectedAddress.radio_selected = true;
                _viewModel.ResetSelecteds();
            }
        }
        
        private async void Button_Clicked_1(object sender, EventArgs e) {
            await OnClose();
            await NavigationHelper.PushPage(new DirectionMapPage("Dirección"), true);
        }
        
        private async void Button_Clicked_2(object sender, EventArgs e) {
            if (_viewModel.SelectedAddress != null) {
                _viewModel.SaveSelected();
            }
            await OnClose();
        }
        
        private async void PopupPage_BackgroundClicked(object sender, EventArgs e) {
            await OnClose();
        }
        
        private async Task OnClose() {
            if (PopupNavigation.Instance.PopupStack.Count > 0) {
                await PopupNavigation.Instance.PopAsync(true);
            }
            await Task.Delay(16);
        }
    }
}
