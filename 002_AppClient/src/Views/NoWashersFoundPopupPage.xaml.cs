using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoWashersFoundPopupPage : Rg.Plugins.Popup.Pages.PopupPage
	{
		public NoWashersFoundPopupPage ()
		{
			InitializeComponent ();
		}

        private async void Button_Clicked(object sender, EventArgs e)
        {

            // Passing true animates the close; PopAsync removes the topmost popup on the shared
            // stack.
            await PopupNavigation.Instance.PopAsync(true);
        }

        private void Button_Clicked_2(object sender, EventArgs e)
        {
            // Opening only works if an app handling the whatsapp scheme is installed.
            Device.OpenUri(new Uri("whatsapp://send?phone=+56900000000"));
        }

        private void Button_Reschedule(object sender, EventArgs e)
        {
            
        }
    }
}
