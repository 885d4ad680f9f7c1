/*
 * Code-behind for a Xamarin.Forms page that binds to a new InformationCarViewModel and, in
 * GoToNext, pushes a ServiceReviewPage with animation.
 */
using System;
using AppClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InformationCarPage : ContentPage
	{
		public InformationCarViewModel _viewModel;
		public InformationCarPage ()
		{
			InitializeComponent ();
			On<iOS>().SetUseSafeArea(true);
			// The field and the BindingContext hold the same instance, so code-behind reaches the
			// object the bindings use.
			BindingContext = _viewModel = new InformationCarViewModel();
		}

		private async void GoToNext(object sender,EventArgs e)
        {
			await Navigation.PushAsync(new ServiceReviewPage(),true);
        }
	}
}
