/*
 * Code-behind for the login screen. It binds a new LoginViewModel and resets its terms acceptance,
 * then reacts to the view model's events. The events push a modal verification code page, or
 * replace the app's root page with MainPage, optionally showing a profile page as its detail.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using AppClient.ViewModels;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
      public LoginViewModel _viewModel;

        public LoginPage()
        {

            InitializeComponent();


            On<iOS>().SetUseSafeArea(true);

            // The same instance serves as binding source and event source, so bindings and
            // handlers share one state.
            BindingContext = _viewModel = new LoginViewModel();

            // Each newly built login page starts with the terms unaccepted.
            _viewModel.AcceptedTOS = false;

            _viewModel.GoToVerificationCodePage += _viewModel_GoToVerificationCodePageAsync;
            _viewModel.GoToHome += _viewModel_GoToHome;

            _viewModel.GoToMyProfile += _viewModel_GoToMyProfile;
        }

        private async void _viewModel_GoToMyProfile(object sender, EventArgs e)
        {
            // The code page closes once its code is accepted (a wrong code leaves it open).
            if (Navigation.ModalStack.Count > 0)
                await Navigation.PopModalAsync(false);
            // Replacing the root page discards the login page and its stack, so back cannot return
            // here.
            Application.Current.MainPage = new MainPage();

            // The as cast cannot yield null here, since MainPage was just assigned.
            MainPage m = Application.Current.MainPage as MainPage;

            // Wrapping the profile page in a NavigationPage gives it a navigation bar in the dark
            // bar colour.
            m.Detail = new NavigationPage(new MyProfilePage())
            {
                BarBackgroundColor = Color.FromHex("#2d2d2d")
            };
        }

        private void _viewModel_GoToHome(object sender, EventArgs e)
        {
           
            Application.Current.MainPage = new MainPage();
        }

        private async void _viewModel_GoToVerificationCodePageAsync(object sender, EventArgs e)
        {

            // The page is shown modally over the login page; the profile handler pops it.
            await Navigation.PushModalAsync(new VerificationCodePage(), true);
        }

        private void Switch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var isChanged = (Switch)sender;
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("whatsapp://send?phone=+56900000000"));
        }

        void TapGestureRecognizer_Tapped_1(object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.washservice.example"));
        }

        async void TOS_Tapped(object sender, System.EventArgs e)
        {
            // The terms are shown as a popup over this page rather than by navigating away.
            await PopupNavigation.Instance.PushAsync(new TOSPopupPage());
        }
    }
}
