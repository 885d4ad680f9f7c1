/*
 * Shows a service's photos in a popup page whose view model is also its binding context. When the
 * view model raises OnLoadPhotos, every photo in ServicePhotos opens in a full-screen grid
 * browser. Selecting a list item opens a browser with just that item's image. The close button may
 * first offer to reset the stored wash status and rebuild the main page, then pops this popup.
 */
using System;
using System.Linq;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Stormlion.PhotoBrowser;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MyServicePhotosPage : PopupPage
    {
        public MyServicePhotosViewModel _viewModel;

        public MyServicePhotosPage ()
        {
            InitializeComponent ();

            // One instance serves as both binding source and event source, so the handler reads
            // the same photos the bindings show.
            BindingContext = _viewModel = new MyServicePhotosViewModel ();

            _viewModel.OnLoadPhotos += _viewModel_OnLoadPhotos;
        }

        void _viewModel_OnLoadPhotos (object sender, EventArgs e)
        {
            // The browser is built and shown on the main thread, whichever thread raises the
            // event.
            Device.BeginInvokeOnMainThread (() =>
            {
                PhotoBrowser photoBrowser = new PhotoBrowser
                {
                    Photos = _viewModel.ServicePhotos.ToList (),
                    ActionButtonPressed = index =>
                    {
                        // The action button closes the browser through the static Close call, not
                        // through this instance.
                        PhotoBrowser.Close ();
                    },
                    EnableGrid = true
                };

                photoBrowser.Show ();

            });
        }

        /// <summary>
        /// Handles the item selected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void Handle_ItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection raises this again with no item.
            if (e?.SelectedItem == null)
            {
                return;
            }
            // The cast assumes every list item is an ImageModel; any other item type throws here.
            ImageModel item = (ImageModel) e.SelectedItem;

            ShowPhotoBrowser (item);
        }

        /// <summary>
        /// Btns the close.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        async void btn_close (object sender, EventArgs e)
        {
            // The clear-status prompt appears only when the stored wash status is WasherFinished. Declining
            // leaves both the status and the main page as they are.
            if (Settings.CurrentWashStatus == (int)WashStatusEnum.WasherFinished)
            {
                bool answer = await ToastDialogsHelper.ShowConfirmDialog ("Limpiar estados", "¿Limpiar barra de estados?");
                if (answer)
                {
                    Settings.CurrentWashStatus = 0;
                    Xamarin.Forms.Application.Current.MainPage = new MainPage ();
                }
            }
            // The popup is popped on every path, including after the main page was replaced.
            await PopupNavigation.Instance.PopAsync ();
        }

        void ShowPhotoBrowser (ImageModel file)
        {
            try
            {
                PhotoBrowser fullScreenImage = new PhotoBrowser ();
                // Only the selected image is shown, loaded from its downloadURL.
                fullScreenImage.Photos = new System.Collections.Generic.List<Photo> {
                    new Photo {
                        URL = file.downloadURL
                    },
                };
                fullScreenImage.ActionButtonPressed = index =>
                {
                    PhotoBrowser.Close ();
                };
                fullScreenImage.EnableGrid = true;
                fullScreenImage.Show ();
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center and then swallowed, so no browser opens and
                // the page stays usable.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
