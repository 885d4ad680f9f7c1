/*
 * Collects a new address on a Xamarin.Forms page whose bound view model holds the entered values.
 * The click handler checks the name and type, asks the view model to save, and on success moves
 * the root menu page to the addresses entry.
 */
namespace AppClient.Views {
    using AppClient.Helpers;
    using AppClient.Models;
    using Newtonsoft.Json;
    using System;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AddressDetailPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Created in the constructor and also set as BindingContext, so the click handler reads
        /// the same values the bindings fill.
        /// </summary>
        public AppClient.ViewModels.AddressDetailViewModel _viewModel;
        
        /// <summary>
        /// Cast with as, so this is null whenever the application's main page is not a MainPage.
        /// </summary>
        private MainPage RootPage { get => global::Xamarin.Forms.Application.Current.MainPage as MainPage; }
        
        public AddressDetailPage() {
            this.InitializeComponent();
            this.BindingContext = _viewModel = new AppClient.ViewModels.AddressDetailViewModel();
#pragma warning disable CS0618 // Type or member is obsolete
            // On iOS this lays the page out inside the safe-area insets, clear of the notch and
            // home indicator.
            global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<global::Xamarin.Forms.PlatformConfiguration.iOS>(), true);
#pragma warning restore CS0618 // Type or member is obsolete
        }
        
        private async void Button_Clicked(object sender, EventArgs e) {
            // Name is checked before type, so only the first missing field is reported and nothing
            // is saved.
            if ((_viewModel.name == "") || (_viewModel.name == null)) {
                ToastDialogsHelper.ShowDialog("Advertencia", "Selecciona Nombre");
                return;
            }
            if ((_viewModel.DirectionTypeItemSelected == "") || (_viewModel.DirectionTypeItemSelected == null))
            {
                ToastDialogsHelper.ShowDialog("Advertencia", "Selecciona Tipo");
                return;
            }
            // A false result leaves the user on this page with a generic warning.
            var response = await _viewModel.SaveNewAddress();
            
            if (response)
            {
                // The menu entry is passed as the integer value of the enum member.
                await RootPage.NavigateFromMenu((int)MenuItemType.MyAddresses);

            }
            else
            {
                ToastDialogsHelper.ShowDialog("Advertencia", "Selecciona correctamente...");
            }
        }
    }
}
