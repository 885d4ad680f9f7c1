/*
 * Shows a searchable list of quick-reply items for the current operator, backed by
 * FastReplyViewModel. On appearing, it loads items straight away if FastReplyCacheManger reports a
 * successful load. If not, it shows a waiting popup and fills the cache on a background task, then
 * returns to the main thread to close popups and either show a failure toast or load the items.
 * Typing in the search bar reloads the list with the trimmed text as its key. Tapping an item
 * opens FastReplyMenuPage as a popup for that item.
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
    public partial class PersonReply : ContentPage
    {
        /// <summary>
        /// Is null if BindingContext holds another type; OnAppearing checks for this before using
        /// it.
        /// </summary>
        FastReplyViewModel ViewModel
        {
            get { return BindingContext as FastReplyViewModel; }
        }
        private WaittingPage waittingPopup = null;

        /// <summary>
        /// Holds the most recently tapped reply item.
        /// </summary>
        ReplyItem selectedItem = null;
        public PersonReply()
        {
            InitializeComponent();
            
            BindingContext = new FastReplyViewModel();
            searchBar.TextChanged += SearchBar_TextChanged;
            replyList.ItemTapped += ReplyList_ItemTapped;
        }

        /// <summary>
        /// Only a selected ReplyItem opens the menu popup. A tap with no selection, or on another
        /// item type, does nothing.
        /// </summary>
        private async void ReplyList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                ListView lv = sender as ListView;
                if (lv.SelectedItem != null)
                {
                    selectedItem = lv.SelectedItem as ReplyItem;
                    if (selectedItem != null)
                    {
                        await this.Navigation.PushPopupAsync(new FastReplyMenuPage(selectedItem));
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.Log("PersonReply-ReplyList_ItemTapped:" + ex.ToString());
            }
        }

        /// <summary>
        /// Broadcasts the item under Consts.Message_FastReply_Send with this page as the sender
        /// type, then leaves the page.
        /// </summary>
        private void MenuPage_OnSendFastReply(ReplyItem item)
        {
            MessagingCenter.Send<PersonReply, ReplyItem>(this, Consts.Message_FastReply_Send, item);
            this.Navigation.PopAsync();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Null text is treated as empty, so LoadItems always gets a trimmed, non-null key.
                string key = (searchBar.Text ?? "").Trim();
                ViewModel.LoadItems(key,Config.OperatorID);
            }
            catch(Exception ex)
            {
                LogHelper.Log("PersonReply-SearchBar_TextChanged:" + ex.ToString());
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ViewModel == null)
                return;
            
            // The IsBusy check keeps a load that is already running from being started again.
            if (FastReplyCacheManger.LoadSuccess)
            {
                if (ViewModel.IsBusy)
                    return;
                ViewModel.LoadItems("",Config.OperatorID);
            }
            else
            {
                SyncFastReply();
            }
        }

        private void SyncFastReply()
        {
            waittingPopup = new WaittingPage("正在加载数据，请稍等...");
            // The popup push is not awaited, so the background load can start while the popup is
            // still opening.
            Navigation.PushPopupAsync(waittingPopup);
            Action load = () =>
            {
                try
                {
                    FastReplyCacheManger.LoadFastReply();
                    // UI calls are marshalled to the main thread because this lambda runs on a
                    // thread-pool thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Closes the waiting popup, and any other open popup, before reporting the
                        // result.
                        this.Navigation.PopAllPopupAsync(true);
                        if (!FastReplyCacheManger.LoadSuccess)
                        {
                            DependencyService.Get<IToast>().ShortAlert("数据加载失败!");
                        }
                        else
                        {
                            if (ViewModel.IsBusy)
                                return;
                            ViewModel.LoadItems("", Config.OperatorID);
                        }
                    });
                }
                catch(Exception ex)
                {
                    // If LoadFastReply throws, the error is logged and the main-thread block is
                    // never queued.
                    LogHelper.Log("PersonReply-SyncFastReply:" + ex.ToString());
                }
            };
            // Started without awaiting, so SyncFastReply returns at once and OnAppearing is not
            // blocked.
            System.Threading.Tasks.Task.Run(load);


            
        }
    }
}
