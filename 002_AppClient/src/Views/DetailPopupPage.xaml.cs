/*
 * Shows wash details in a popup whose view model serves as its binding context. When the view
 * model raises OnLoadPhotos, a photos popup is pushed on top. Closing the page either offers a
 * status reset for a finished wash or stops the view model's timer, then pops every open popup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;

using AppClient.ViewModels;
using AppClient.Helpers;
using AppClient.Models;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPopupPage : PopupPage
    {
        /// <summary>
        /// The same instance is the BindingContext and is used by the handlers to stop its timer
        /// and run the photos command.
        /// </summary>
        private DetailPopupPageViewModel _viewModel;

        public DetailPopupPage()
        {
            InitializeComponent();
            // On iOS, keeps the popup's content inside the safe-area insets.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            BindingContext = _viewModel = new DetailPopupPageViewModel();
            _viewModel.OnLoadPhotos += _viewModel_OnLoadPhotos;
        }

        private async void btn_close(object sender, EventArgs e)
        {
            // Only a finished wash offers the reset. Declining the dialog still closes the popups, and
            // the timer is stopped only in the other branch.
            if (Settings.CurrentWashStatus == (int)WashStatusEnum.WasherFinished)
            {
                if ( await ToastDialogsHelper.ShowConfirmDialog("Limpiar estados", "¿Limpiar barra de estados?") )
                {
                    Settings.CurrentWashStatus = 0;
                    // A fresh MainPage replaces the root page once the status has been cleared to
                    // 0.
                    Application.Current.MainPage = new MainPage();
                }
            }
            else
            {
                _viewModel.timer1.Stop();
            }

            // PopAllAsync removes every popup on the stack, including a photos popup pushed from
            // this page.
            CloseAllPopup();
        }

        private async void _viewModel_OnLoadPhotos(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new MyServicePhotosPage());
        }

        private void btn_viewphoto(object sender, System.EventArgs e)
        {
            // The button passes no parameter to the view model's command.
            _viewModel.OnPhotosClickedCommand.Execute(null);
        }

        /// <summary>
        /// Being async void, callers cannot await it, so btn_close returns before the popups finish
        /// closing.
        /// </summary>
        private async void CloseAllPopup()
        {
            await PopupNavigation.Instance.PopAllAsync();
        }
    }
}
