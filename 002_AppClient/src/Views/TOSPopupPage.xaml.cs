/*
 * Terms popup that a background tap or the close button dismisses; both route to CloseAllPopup,
 * which pops every open popup, not only this one.
 */
using System;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppClient.Views
{
    public partial class TOSPopupPage : PopupPage
    {
        public TOSPopupPage ()
        {
            InitializeComponent ();
        }

        void PopupPage_BackgroundClicked (object sender, EventArgs e)
        {
            this.CloseAllPopup ();
        }

        void OnCloseButtonTapped (object sender, EventArgs e)
        {
            this.CloseAllPopup ();
        }

        async void CloseAllPopup ()
        {
            await PopupNavigation.Instance.PopAllAsync ();
        }

    }
}
