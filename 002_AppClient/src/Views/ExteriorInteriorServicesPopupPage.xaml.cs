/*
 * Shows a popup page that keeps its content within the iOS safe area, and closes every open popup
 * when its background or close button is tapped.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExteriorInteriorServicesPopupPage : Rg.Plugins.Popup.Pages.PopupPage
	{
		public ExteriorInteriorServicesPopupPage()
		{
			this.InitializeComponent();

			// This only applies on iOS and keeps content clear of the notch and home indicator.
			this.On<iOS>().SetUseSafeArea(true);
		}

		void PopupPage_BackgroundClicked(object sender, EventArgs e)
		{
			CloseAllPopup();
		}

		void OnCloseButtonTapped(object sender, EventArgs e)
		{
			CloseAllPopup();
		}

		/// <summary>
		/// PopAllAsync empties the whole popup stack, not just this page.
		/// </summary>
		async void CloseAllPopup()
		{
			await PopupNavigation.Instance.PopAllAsync();
		}
	}
}
