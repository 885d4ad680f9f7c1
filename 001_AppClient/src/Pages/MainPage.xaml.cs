using System;
using AppClient.Code;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Pages
{
    /// <summary>
    /// The main page: the menu (MainPageMaster) and, as detail, a
    /// NavigationPage of the chosen menu item's page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            ListView_ItemSelected(MasterPage.ListView, new SelectedItemChangedEventArgs(MasterPage.ListView.SelectedItem, 0));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // LoginPage starts the sync before this page appears; App opens it on a later start
            // (RunState != 0) or after a sync error with none running, so log in again first.
            if (!Config.InitSuccess) SynchData.Instance.AutoLogin();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MainPageMenuItem;
            // Clearing the selection below raises this event again with null.
            if (item == null)
                return;
            foreach (MainPageMenuItem m in MasterPage.ListView.ItemsSource) m.SetColors(m == item);
            Page page = (Page)Activator.CreateInstance(item.TargetType);
            page.Title = item.Title;
            Detail = new NavigationPage(page);
            IsPresented = false;

            // Without this, tapping the same item again raises no event.
            MasterPage.ListView.SelectedItem = null;
        }
    }
}
