/*
 * Code-behind for a page bound to a wash-request review view model: each time it appears it
 * refreshes discount rows and warns about incomplete profile data, and it opens a modal waiting
 * page when the view model raises its navigation event.
 */
using System;
using AppClient.ViewModels;
using AppClient.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceReviewPage : ContentPage
    {
        public WashRequestReviewViewModel _viewModel;

        public ServiceReviewPage()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);

            // Creamos la instancia del ViewModel
            BindingContext = _viewModel = new WashRequestReviewViewModel();
            // The page owns navigation, so the view model only signals through this event.
            _viewModel.GoToWaitingPage += _viewModel_GoToWaitingPage;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only subscribers registered for this message name with a string sender receive it.
            MessagingCenter.Send<string>("App", "FromResumeCheckFirebase");
            if (Settings.IsReSchedule)
            {
                // Clearing the flag here keeps it from carrying over into later visits.
                Settings.IsReSchedule = false;
            }

            // En caso de que el usuario no tenga completado sus datos, le indicamos que requerimos de ellos
            if (!UserDataHelper.IsUserDataCompleted())
            {
                ToastDialogsHelper.ShowDialog("Datos personales obligatorios", "Para poder realizar el servicio, necesitamos que completes tus datos en Mi Perfil, en caso contrario no podrás solicitar tu lavado.");
            }
            // Auto sizes the rows to their content; height 0 hides them, so a DiscountRate of 0
            // collapses all three.
            if(Settings.DiscountRate > 0)
            {
                DiscountRow1.Height = GridLength.Auto;
                DiscountRow2.Height = GridLength.Auto;
                DiscountRow3.Height = GridLength.Auto;
            }
            else
            {
                DiscountRow1.Height = 0;
                DiscountRow2.Height = 0;
                DiscountRow3.Height = 0;
            }
        }

        private async void _viewModel_GoToWaitingPage(object sender, EventArgs e)
        {
            // En caso de que estemos en medio de un pago, no mostramos la página de espera
            if (!Settings.IsInPaymentProcess)
            {
                await Navigation.PushModalAsync(new WaitingPage(), true);
            }
        }
    }
}
