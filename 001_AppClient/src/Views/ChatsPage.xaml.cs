/*
 * Shows the chatting sessions in lvChat and opens a DialoguePage for a tapped row. Its
 * BindingContext is a VisitorListViewModel, of which only ChatItems is used here. While the page
 * is visible it subscribes to three SynchData messages, each of which reloads the whole list on
 * the main thread. It unsubscribes when the page disappears, so a hidden page does no reloads.
 * LoadItems switches between the list and the empty placeholder according to the chat count.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AppClient.ViewModels;
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;

namespace AppClient.Views
{
    /// <summary>
    /// The running chats: the cached sessions of status 3 (chatting) and 4, as ColleagueChatItem
    /// rows; a tap opens the chat.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatsPage : ContentPage
    {
        VisitorListViewModel ViewModel
        {
            get
            {
                // Returns null if BindingContext has been set to another type.
                return BindingContext as VisitorListViewModel;
            }
        }

        public ChatsPage()
        {
            InitializeComponent();

            BindingContext = new VisitorListViewModel();

            lvChat.ItemTapped += ListView_ItemTapped;
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The row is read from SelectedItem; a tap that leaves nothing selected does
                // nothing.
                VisitorItem visitor = lvChat.SelectedItem as VisitorItem;
                if (visitor == null) return;
                // The session is looked up again in the cache. If it has left the cache since the
                // list was loaded, the tap is ignored.
                DummySessionItem session = SessionCacheManager.GetCacheModel<DummySessionItem>(visitor.Sessionid);
                if (session == null) return;

                // As VisitorsMenuPage's 查看对话: the chat goes on the app's page.
                await Application.Current.MainPage.Navigation.PushAsync(new DialoguePage(session));
            }
            catch (Exception ex)
            {
                // In an async void handler an uncaught exception would go to the synchronization
                // context, so every failure here is only logged.
                LogHelper.Log("ChatsPage-ListView_ItemTapped:" + ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cache is updated before each message is sent, so every one reloads from it.
            MessagingCenter.Subscribe<SynchData, Tuple<List<DummySessionItem>, List<UnreadMessage>, List<OperatorItem>>>(this, Consts.Message_Session_Update, (s, d) => Device.BeginInvokeOnMainThread(LoadItems));
            MessagingCenter.Subscribe<SynchData, string[]>(this, Consts.Message_Session_Remove, (s, d) => Device.BeginInvokeOnMainThread(LoadItems));
            MessagingCenter.Subscribe<SynchData>(this, Consts.Message_ChatList_Reload, s => Device.BeginInvokeOnMainThread(LoadItems));

            // A load is skipped while one is running; LoadItems sets and clears IsBusy itself.
            if (ViewModel != null && !ViewModel.IsBusy) LoadItems();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribe must use the same sender and argument types as Subscribe, otherwise the
            // subscription stays in place.
            MessagingCenter.Unsubscribe<SynchData, Tuple<List<DummySessionItem>, List<UnreadMessage>, List<OperatorItem>>>(this, Consts.Message_Session_Update);
            MessagingCenter.Unsubscribe<SynchData, string[]>(this, Consts.Message_Session_Remove);
            MessagingCenter.Unsubscribe<SynchData>(this, Consts.Message_ChatList_Reload);
        }

        private void LoadItems()
        {
            try
            {
                ViewModel.LoadItems();

                // Exactly one of the two panels shows: the list when there are chats, the
                // placeholder when there are none.
                slChat.IsVisible = ViewModel.ChatItems.Count > 0;
                slNoChat.IsVisible = ViewModel.ChatItems.Count == 0;
            }
            catch (Exception ex)
            {
                LogHelper.Log("ChatsPage-LoadItems:" + ex.ToString());
            }
        }
    }
}
