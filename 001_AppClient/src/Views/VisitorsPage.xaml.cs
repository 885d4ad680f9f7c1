/*
 * Shows a view model's visitor sessions in three lists, each paired with an empty-state panel, and
 * opens a menu popup for a tapped visitor. OnAppearing subscribes to three SynchData messages and
 * loads the lists, and OnDisappearing unsubscribes, so pushed updates reach the page only while it
 * is shown. The message handlers move to the main thread, change the view model's lists, then call
 * UpdateListVisiable so each list and its hint panel match the new counts. Exceptions in the tap
 * handler and message handlers are logged through LogHelper, not rethrown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AppClient.ViewModels;
using AppClient.Code.Models;
using Rg.Plugins.Popup.Extensions;
using AppClient.Views.Visitors;
using AppClient.Controls;
using AppClient.Code;
using AppClient.Code.Common;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorsPage : ContentPage
    {
        /// <summary>
        /// Casts on every read rather than storing a field, so it yields null if BindingContext is
        /// replaced by anything other than a VisitorListViewModel; only OnAppearing checks for that
        /// null.
        /// </summary>
        VisitorListViewModel ViewModel
        {
            get
            {
                return BindingContext as VisitorListViewModel;
            }
        }
        /// <summary>
        /// Code-behind for the three visitor tabs. All three lists share one tap handler, and the
        /// lists and empty-state hints are refreshed only by OnAppearing and the three pushed
        /// messages.
        /// </summary>
        public VisitorsPage()
        {
            InitializeComponent();

            BindingContext = new VisitorListViewModel();

            lvVisit.ItemTapped += ListView_ItemTapped;
            lvWait.ItemTapped += ListView_ItemTapped;
            lvAway.ItemTapped += ListView_ItemTapped;
        }

        /// <summary>
        /// This is async void because it is an event handler, so the try/catch keeps a failing
        /// cache lookup or popup push from escaping to the event's caller. The popup gets the
        /// session that SessionCacheManager holds for the item's Sessionid, not the tapped
        /// VisitorItem itself, so a visitor with no cached session opens nothing.
        /// </summary>
        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var lv = sender as ListView;
                if (lv.SelectedItem == null) return;
                VisitorItem visitor = lv.SelectedItem as VisitorItem;
                if (visitor == null) return;
                DummySessionItem session = SessionCacheManager.GetCacheModel<DummySessionItem>(visitor.Sessionid);
                if (session == null) return;

                await Navigation.PushPopupAsync(new VisitorsMenuPage(session));
            }
            catch (Exception ex)
            {
                LogHelper.Log("VisitorsPage-ListView_ItemTapped:" + ex.ToString());
            }
        }

        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<SynchData, Tuple<List<DummySessionItem>, List<UnreadMessage>, List<OperatorItem>>>(this, Consts.Message_Session_Update, MsgCallBack);
            MessagingCenter.Subscribe<SynchData, string[]>(this, Consts.Message_Session_Remove, RemoveCallBack);
            MessagingCenter.Subscribe<SynchData>(this, Consts.Message_ChatList_Reload, ReloadCallBack);
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenter.Unsubscribe<SynchData, Tuple<List<DummySessionItem>, List<UnreadMessage>, List<OperatorItem>>>(this, Consts.Message_Session_Update);
            MessagingCenter.Unsubscribe<SynchData, string[]>(this, Consts.Message_Session_Remove);
            MessagingCenter.Unsubscribe<SynchData>(this, Consts.Message_ChatList_Reload);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SubscribeToMessages();

            // When the view model reports IsBusy, both the reload and the panel refresh are
            // skipped and the lists stay as they were.
            if (ViewModel != null && !ViewModel.IsBusy)
            {
                ViewModel.LoadItems();

                UpdateListVisiable();
            }
        }

        /// <summary>
        /// Each list panel and its empty-state panel get opposite values from the same count. With
        /// WaitItems.Count at 0, slWait is hidden and slNoWait is shown; with 3 it is the reverse.
        /// Call this after every change to the three collections so the panels match the counts.
        /// </summary>
        private void UpdateListVisiable()
        {
            slWait.IsVisible = ViewModel.WaitItems.Count > 0;
            slNoWait.IsVisible = ViewModel.WaitItems.Count == 0;

            slVisit.IsVisible = ViewModel.VisitItems.Count > 0;
            slNoVisit.IsVisible = ViewModel.VisitItems.Count == 0;

            slAway.IsVisible = ViewModel.AwayItems.Count > 0;
            slNoAway.IsVisible = ViewModel.AwayItems.Count == 0;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeToMessages();
        }

        /// <summary>
        /// After an automatic log-in the cache holds the server's sessions anew: the lists are rebuilt.
        /// </summary>
        private void ReloadCallBack(SynchData sender)
        {
            // Message callbacks may arrive off the UI thread, so the reload and panel update are
            // queued on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.LoadItems();
                UpdateListVisiable();
            });
        }

        private void RemoveCallBack(SynchData sender, string[] data)
        {
            try
            {
                if (data == null || data.Length == 0) return;

                Device.BeginInvokeOnMainThread(() =>
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each id string is converted with CheckData.Check_Long before
                        // RemoveFromList, and the panels are refreshed once after the whole batch.
                        var sessionid = CheckData.Check_Long(data[i]);
                        ViewModel.RemoveFromList(sessionid);
                    }

                    UpdateListVisiable();
                });
            }
            catch (Exception e)
            {
                LogHelper.Log("VisitorsPage-RemoveCallBack:" + e.ToString());
            }
        }

        private void MsgCallBack(SynchData sender, Tuple<List<DummySessionItem>, List<UnreadMessage>, List<OperatorItem>> data)
        {
            try
            {
                // Returns early only when both the session list and the unread list are null or
                // empty, so a message that carries only unread messages still goes on.
                if (data == null ||
                    ((data.Item1 == null || data.Item1.Count == 0) && (data.Item2 == null || data.Item2.Count == 0)))
                {
                    return;
                }

                Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
                jo.Add("sessions", data.Item1 == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(data.Item1));

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (data.Item1 != null)
                    {
                        for (int i = 0; i < data.Item1.Count; i++)
                        {
                            DummySessionItem session = data.Item1[i];

                            // Every incoming session is first passed to RemoveFromList by its
                            // sessionid, then added at the top of the list matching its status: 2
                            // goes to AddTopToWaitList, 1 to AddTopToVisitList and
                            // EnumStatus.IsFinished to AddTopToAwayList. For example, a session
                            // arriving with status 1 ends up first in the visit list. A status
                            // matching none of the three is only removed.
                            ViewModel.RemoveFromList(session.sessionid);

                            if (session.status == 2)
                            {
                                ViewModel.AddTopToWaitList(session);
                            }

                            if (session.status == 1)
                            {
                                ViewModel.AddTopToVisitList(session);
                            }

                            if (session.status == EnumStatus.IsFinished)
                            {
                                ViewModel.AddTopToAwayList(session);
                            }
                        }

                        // Panel visibility is refreshed once, after all sessions are placed, and
                        // only when a session list arrived.
                        UpdateListVisiable();
                    }

                    if (data.Item2 != null)
                    {
                        ViewModel.UpdateUnreadMsg(data.Item2);
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("VisitorsPage-MsgCallBack:" + ex.ToString());
            }
        }
    }
}
