/*
 * Tapping a service row stores it on the view model and runs its photos command, and whenever the
 * view model raises OnLoadPhotos the page pushes a photos popup.
 */
using AppClient.Models;
using AppClient.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class BeforeServiceTabPage : ContentPage
  {
    private MyServicesViewModel _viewModel;

    public BeforeServiceTabPage()
    {
      InitializeComponent();

      this.BindingContext = _viewModel = new MyServicesViewModel();
      // Register event handler
      _viewModel.OnLoadPhotos += _viewModel_OnLoadPhotos;
    }

    // Eventhandler handler to load Popup Page MyServicePhotosPage
    private async void _viewModel_OnLoadPhotos(object sender, EventArgs e)
    {
      await PopupNavigation.Instance.PushAsync(new MyServicePhotosPage(), true);
    }

    private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // Clearing the selection below fires this handler again with a null item, which this check
      // ignores.
      if (e?.SelectedItem == null)
        return;

      // This is set before the command runs, so the command sees the tapped row.
      _viewModel.MyServiceSelected = (MyServicesModel)e.SelectedItem;
      // Call command to load images
      _viewModel.OnPhotosClickedCommand.Execute(null);
      // Clearing the selection lets the same row be tapped again.
      ServicesListView.SelectedItem = null;
    }
  }
}
