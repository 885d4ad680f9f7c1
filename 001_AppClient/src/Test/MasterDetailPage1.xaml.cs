/*
 * Builds a master-detail shell that hides its navigation bar. Selecting a menu item replaces the
 * detail with a new page wrapped in a NavigationPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPage1 : MasterDetailPage
    {
        public MasterDetailPage1()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterDetailPage1MenuItem;
            if (item == null)
                return;
            Page page = null;
            // The item with Id 1 always opens a fresh Page1.
            if (item.Id == 1)
            {
                page = new Page1();
                page.Title = "Page1";
            }
            else
            {
                // Any other item needs a TargetType with a parameterless constructor that derives
                // from Page; otherwise the cast throws.
                page = (Page)Activator.CreateInstance(item.TargetType);
                page.Title = item.Title;
            }
            Detail = new NavigationPage(page);
            IsPresented = false;

            // Clearing the selection lets the same item be chosen again; the resulting null
            // selection is caught by the earlier check.
            MasterPage.ListView.SelectedItem = null;
        }
    }
}
