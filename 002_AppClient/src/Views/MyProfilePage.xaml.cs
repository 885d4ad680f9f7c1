/*
 * Profile page bound to a view model it creates; on each appearance during a first run, it shows a
 * required-data dialog and focuses the name entry.
 */
using AppClient.Helpers;
using AppClient.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfilePage : ContentPage
    {
        MyProfileViewModel _viewModel;

	    public MyProfilePage()
	    {
	        InitializeComponent();
	        // Keeps iOS content clear of notches and rounded screen corners.
	        On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // The field holds the same instance that the bindings use.
            BindingContext = _viewModel = new MyProfileViewModel();
	    }

	    protected override void OnAppearing()
	    {
	        base.OnAppearing();
	        
	        if(Settings.IsFirstRun)
	        {
	            ToastDialogsHelper.ShowDialog("Completar datos Obligatorios","Para dar un mejor servicio necesitamos que completes los datos de este formulario.");
	            entryName.Focus();
	        }
	    }
    }
}
