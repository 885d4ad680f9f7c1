/*
 * Binds a new CategoryCarViewModel as the page's data context, turns on the iOS safe area, and
 * closes the page by popping navigation once the view model raises OnSavedCar.
 */
using System;
using AppClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryCarPage : ContentPage
    {
        private CategoryCarViewModel _viewModel;

        public CategoryCarPage()
        {
            InitializeComponent();

            // The field and BindingContext share one instance, so the saved-car event comes from
            // the view model the XAML bindings drive.
            BindingContext = _viewModel = new CategoryCarViewModel();

            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            _viewModel.OnSavedCar += _viewModel_OnSavedCar;
        }

        private async void _viewModel_OnSavedCar(object sender, EventArgs e)
        {
            // Returns to whichever page pushed this one.
            await Navigation.PopAsync();
        }
    }
}
