/*
 * Code-behind for a page listing the user's addresses, bound to a MyAddressViewModel created in
 * the constructor. Picking a list item marks that address as selected and saves it, each row's
 * button deletes its own address through the view model's command, and a menu item opens the map
 * page. The confirm button saves any selection and switches the main page to the new wash request
 * screen.
 */
using System;
using AppClient.Helpers;
using AppClient.ViewModels;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class MyAddressPage : ContentPage
  {

    MyAddressViewModel _viewModel;

    /// <summary>
    /// Resolves to null when the application's main page is not a MainPage.
    /// </summary>
    MainPage RootPage => Application.Current.MainPage as MainPage;

    public MyAddressPage()
    {
      InitializeComponent();
      // One instance serves as both binding context and _viewModel, so the handlers change the
      // same data the page shows.
      BindingContext = _viewModel = new MyAddressViewModel();
    }

    private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // SelectedItem is null when the selection is cleared, and the check below then skips marking
      // and saving.
      var _selected = (Models.AddressListModel)e.SelectedItem;
      _viewModel.SelectedAddress = _selected;
      if (_viewModel.SelectedAddress != null)
      {
        _viewModel.SelectedAddress.radio_selected = true;
        _viewModel.ResetSelecteds();
        _viewModel.SaveSelected();
      }
    }

    async void MenuItem1_Clicked(object sender, EventArgs e)
    {
      await NavigationHelper.PushPage(new DirectionMapPage(null), true);
    }

    void Button_Clicked(object sender, EventArgs e)
    {
      var _deleteButton = (Button)sender;
      // A row button's BindingContext is the address bound to that row, which identifies the
      // address to delete.
      if (_deleteButton.BindingContext != null)
      {
        var _address = (Models.AddressListModel)_deleteButton.BindingContext;
        _viewModel.DeleteAddressCommand.Execute(_address);
      }
    }

    async void Button_Clicked_1(object sender, EventArgs e)
    {
      if (_viewModel.SelectedAddress != null)
      {
        _viewModel.SaveSelected();
      }
      // Runs even when no address is selected, so the page always returns to the wash request.
      await RootPage.NavigateFromMenu((int)Models.MenuItemType.NewWashRequest);
    }

  }
}
