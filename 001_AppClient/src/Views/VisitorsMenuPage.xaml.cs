using AppClient.Code.Common;
using AppClient.Code.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    /// <summary>
    /// The menu of a visitor tapped in VisitorsPage: opens the
    /// session's DialoguePage, where DialogueMenuPage offers what its status allows.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorsMenuPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private DummySessionItem Session = null;

        public VisitorsMenuPage(DummySessionItem session)
        {
            InitializeComponent();
            Session = session;
        }

        private async void OnDialogue(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopPopupAsync();
                // A popup has no navigation stack of its own: the chat goes on the app's page.
                await Application.Current.MainPage.Navigation.PushAsync(new DialoguePage(Session));
            }
            catch (Exception ex)
            {
                LogHelper.Log("VisitorsMenuPage-OnDialogue:" + ex.ToString());
            }
        }

        private async void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }
    }
}
