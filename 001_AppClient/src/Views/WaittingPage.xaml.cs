/*
 * Shows a popup waiting page with an optional message, and ignores the hardware back button so the
 * popup cannot be closed that way.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WaittingPage : PopupPage
	{
		public WaittingPage(string tip = null)
		{
            InitializeComponent();

            // A null or empty tip keeps the label's default text from the XAML.
            if (!string.IsNullOrEmpty(tip))
            {
                labWait.Text = tip;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // 禁用返回按键
            return true;
        }
    }
}
