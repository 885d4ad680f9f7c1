/*
 * A Xamarin.Forms page that lists company quick replies from a FastReplyViewModel it creates as
 * its own binding context. Search text changes reload the list using the trimmed text, and each
 * appearance reloads it with no argument unless the view model is busy. Tapping a reply opens a
 * FastReplyMenuPage popup for that item. MenuPage_OnSendFastReply broadcasts a reply through
 * MessagingCenter, then pops this page.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using AppClient.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppClient.Views.FastReply
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyReply : ContentPage
    {
        /// <summary>
        /// Casts with as, so this is null if the BindingContext is replaced by another type;
        /// OnAppearing checks for that.
        /// </summary>
        private FastReplyViewModel ViewModel
        {
            get { return this.BindingContext as FastReplyViewModel; }
        }

        ReplyItem selectedItem = null;
        public CompanyReply()
        {
            InitializeComponent();
            this.BindingContext = new FastReplyViewModel();
            searchBar.TextChanged += SearchBar_TextChanged;
            replyList.ItemTapped += ReplyList_ItemTapped;
        }

        /// <summary>
        /// Exceptions are caught and logged here because an async void handler has no caller to
        /// pass them to.
        /// </summary>
        async void ReplyList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var lv = (sender as ListView);
                if (lv.SelectedItem != null)
                {
                    selectedItem = lv.SelectedItem as ReplyItem;
                    if (selectedItem != null)
                    {
                        await this.Navigation.PushPopupAsync(new FastReplyMenuPage(selectedItem));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("CompanyReply-ReplyList_ItemTapped:" + ex.ToString());
            }
        }

        void MenuPage_OnSendFastReply(ReplyItem item)
        {
            MessagingCenter.Send(this, Consts.Message_FastReply_Send, item);
            this.Navigation.PopAsync();
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Trim makes a search of only spaces behave like an empty search; a cleared (null)
                // Text searches for everything.
                var info = (searchBar.Text ?? "").Trim();
                ViewModel.LoadItems(info);
            }
            catch (Exception ex)
            {
                LogHelper.Log("CompanyReply-SearchBar_TextChanged:" + ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The IsBusy check skips a reload while one is already running.
            if (ViewModel != null&&!ViewModel.IsBusy)
            {
               ViewModel.LoadItems();
            }
        }
    }
}
