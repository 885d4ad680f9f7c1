/*
 * Popup whose background tap and close button both pop every open popup, with animation, not just
 * this one.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExteriorServicePage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ExteriorServicePage()
        {
            InitializeComponent();
        }

        private void PopupPage_BackgroundClicked(object sender, EventArgs e)
        {
            CloseAllPopup();
        }
        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        async void CloseAllPopup()
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
