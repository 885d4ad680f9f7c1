/*
 * Shows a popup bound to a new CheckDataPopupPageViewModel. Its button pushes the extra-service
 * page when Settings.SendNow is set, or the washer-scheduling page otherwise, then closes the
 * popups; tapping the background only closes them.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using AppClient.ViewModels;
using AppClient.Helpers;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckDataPopupPage:PopupPage
    {
        CheckDataPopupPageViewModel _viewModel = null;
        public CheckDataPopupPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new CheckDataPopupPageViewModel();
        }

        void PopupPage_BackgroundClicked(object sender, System.EventArgs e)
        {
            CloseAllPopup();
        }

        async void btn_goschedule(System.Object sender, System.EventArgs e)
        {
            if(Settings.SendNow)
            {
                await NavigationHelper.PushPage(new ExtraServicePage(), true);            
            }
            else
            {
                await NavigationHelper.PushPage(new ScheduleWasherPage(), true);
            }

            // Runs after the awaited push, so the next page is already on the stack before the
            // popups are removed.
            CloseAllPopup();
        }

        /// <summary>
        /// Being async void, callers cannot await it, so closing finishes in the background.
        /// </summary>
        async void CloseAllPopup()
        {
            // Removes every popup on the stack, not only this one.
            await PopupNavigation.Instance.PopAllAsync();
        }
    }
}
