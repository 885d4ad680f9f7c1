/*
 * Builds a test page for saving and reading CustomerItem records. Two entries are bound to a
 * CustomerItem held as the binding context, so whatever the user types lands on that object. The
 * save button passes that object to CustomerDatabase.DB. The read button fetches every stored item
 * and shows them as JSON in an alert.
 */
using AppClient.Code.Data;
using AppClient.Code.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbTest : ContentPage
    {
        public DbTest()
        {
            InitializeComponent();
            // The entries bind to this object; Entry.Text binds two-way by default, so the save
            // handler reads the typed values back from it.
            this.BindingContext = new CustomerItem();
            this.Title = "Sqlite测试";
            Entry e_name = new Entry();
            e_name.SetBinding(Entry.TextProperty, "Name");
            Entry e_age = new Entry();
            e_age.SetBinding(Entry.TextProperty, "Age");
            Button btnsave = new Button() { Text = "Save" };
            btnsave.Clicked += async (sender, e) =>
            {
                try
                {
                    var item = (CustomerItem)this.BindingContext;
                    var n = await CustomerDatabase.DB.SaveItemAsync(item);
                    // A returned count above zero is reported as success; zero is reported as
                    // failure.
                    await this.DisplayAlert("保存", n > 0 ? "保存成功" : "保存失败", "ok");
                }
                catch(Exception ex)
                {
                    // Failures are only logged; the user sees no alert.
                    Code.Common.LogHelper.Log("DbTest-save:" + ex.ToString());
                }
            };

            Button btnread = new Button() { Text = "读取" };
            btnread.Clicked += async (sender, e) =>
            {
                // Fetches all stored items and serializes them into one JSON string for the alert.
                List<CustomerItem> items = await CustomerDatabase.DB.GetItemsAsync();                
                string json=JsonConvert.SerializeObject(items);
                await this.DisplayAlert("保存", json, "ok");
            };


            StackLayout stackLayout = new StackLayout
            {
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    new Label() { Text="Name"},
                    e_name,
                    new Label() { Text="Age"},
                    e_age,
                    btnsave,
                    btnread
                }
            };
            Content = stackLayout;
        }
    }
}
