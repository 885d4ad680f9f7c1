/*
 * Shows the user's cars through a MyCarsViewModel set as the binding context, and handles their
 * selection and deletion, adding a car via CategoryCarPage, and moving on to a wash request.
 * Selecting a row sets its radio_selected flag before ResetSelecteds and SaveSelected are called.
 */
using System;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AppClient.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCarsPage : ContentPage
    {
        MyCarsViewModel _viewModel;
        /// <summary>
        /// Evaluated on each access; the as cast gives null when the current main page is not a
        /// MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public MyCarsPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new MyCarsViewModel();
        }

        /// <summary>
        /// Stays false until the first OnAppearing, so the first appearance skips LoadMyCars and
        /// every later one runs it.
        /// </summary>
        bool appeared;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Back from CategoryCarPage, the list shows the car just added.
            if (appeared) _viewModel.LoadMyCars();
            appeared = true;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection gives a null item, which the check below skips.
            var item = (CarModel)e.SelectedItem;
            _viewModel.SelectedCar = item;
  
            if (_viewModel.SelectedCar != null)
            {
                _viewModel.SelectedCar.radio_selected = true;
                 _viewModel.ResetSelecteds();
                _viewModel.SaveSelected();
            }
        }

        async void MenuItem1_Clicked(System.Object sender, System.EventArgs e)
        {
            await NavigationHelper.PushPage(new CategoryCarPage(), true);
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            var carBtn = (Button)sender;
            // The sender's BindingContext is cast to the CarModel passed to DeleteCarCommand; a
            // null context does nothing.
            if (carBtn.BindingContext != null)
            {
                var car = (CarModel)carBtn.BindingContext;
                _viewModel.DeleteCarCommand.Execute(car);
            }
        }

        async void Button_Clicked_1(System.Object sender, System.EventArgs e)
        {
            if (_viewModel.SelectedCar != null)
            {
                _viewModel.SaveSelected();
            }
            // The wash request is the section that follows; this runs even when no car is selected.
            await RootPage.NavigateFromMenu((int)MenuItemType.NewWashRequest);
        }
    }
}
