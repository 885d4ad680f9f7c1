/*
 * Lists pending session transfer requests and lets the user accept, reject or ignore each one.
 * Tapping a row opens a popup menu, but only when that session is still in the session cache. The
 * menu reports the chosen action back through its OnTransferAct event. Accept and reject send a
 * command to the server on a background thread and drop the entry once the server reports no
 * error. Ignore drops the entry locally without contacting the server. The list is reloaded each
 * time the page appears, and again whenever a transfer message arrives while the page is shown.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using AppClient.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferRequestPage : ContentPage
    {
        /// <summary>
        /// Cast of BindingContext; it is null if BindingContext is ever set to something other than
        /// a TransferRequestViewModel.
        /// </summary>
        TransferRequestViewModel ViewModel { get { return BindingContext as TransferRequestViewModel; } }
        /// <summary>
        /// Holds the most recently opened popup; each tap replaces it with a new instance.
        /// </summary>
        TransferRequestMenuPage MenuPage = null;
        public TransferRequestPage()
        {
            InitializeComponent();
            BindingContext = new TransferRequestViewModel();
            // Wired once here, so each tap runs the handler once for the lifetime of the page.
            transferList.ItemTapped += TransferList_ItemTapped;
        }

        async void TransferList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var lv = sender as ListView;
                // A tap with no selected row, or one whose item is not a TransferItem, does
                // nothing.
                if (lv.SelectedItem != null)
                {
                    var item = lv.SelectedItem as TransferItem;
                    if (item != null)
                    {
                        // If the session is no longer in the cache, the tap is ignored and no menu
                        // opens.
                        var session = SessionCacheManager.GetCacheModel<DummySessionItem>(item.sessionid);
                        if (session != null)
                        {
                            MenuPage = new TransferRequestMenuPage(item);
                            // Each new popup gets its own subscription, so the action always
                            // refers to the item that was tapped.
                            MenuPage.OnTransferAct += MenuPage_OnTransferAct;
                            await Navigation.PushPopupAsync(MenuPage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferRequestPage-TransferList_ItemTapped:" + ex.ToString());
            }
        }

        private void MenuPage_OnTransferAct(int act, long sessionid)
        {
            try
            {
                // Any act value other than these three is dropped silently.
                if (act == (int)OpenTransferAct.Reject)
                {
                    Reject(sessionid);
                }
                else if (act == (int)OpenTransferAct.Accept)
                {
                    Accept(sessionid);
                }
                else if (act == (int)OpenTransferAct.Ignore)
                {
                    Ignore(sessionid);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferRequestPage-MenuPage_OnTransferAct:" + ex.ToString());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A transfer arriving while the page shows is listed at once.
            MessagingCenter.Subscribe<SynchData>(this, Consts.Message_Session_Transfer, s => Device.BeginInvokeOnMainThread(LoadItems));
            LoadItems();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the Subscribe in OnAppearing, so a hidden page does not reload and each
            // appearance holds only one subscription.
            MessagingCenter.Unsubscribe<SynchData>(this, Consts.Message_Session_Transfer);
        }

        private void LoadItems()
        {
            // The IsBusy guard skips the call while a load is still running, so an overlapping
            // message does not start a second load.
            if (ViewModel != null && !ViewModel.IsBusy)
            {
                ViewModel.LoadItems();
                // Exactly one of the list and the empty-state tip is visible; for example, a count
                // of 0 shows only the tip.
                transferList.IsVisible = ViewModel.TransferItems.Count > 0;
                labTip.IsVisible = ViewModel.TransferItems.Count == 0;
            }

        }


        #region private
        private void Reject(long sessionid)
        {
            try
            {
                // The HTTP call runs off the UI thread. The outer catch sees only errors raised
                // while starting the task, while failures inside the task reach the inner catch.
                Task.Run(() =>
                {
                    try
                    {
                        var success = false;
                        Dictionary<string, string> d = new Dictionary<string, string>();
                        d.Add("sessionids", sessionid.ToString());
                        // The current tick count is appended, so no two request URLs are the same.
                        string url = Config.ServerURL + "API/Client/oaction.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                        string result = RequestCommon.HttpGetData(url, "rejecttransferchat", d);
                        JObject jobj = null;
                        string msg = string.Empty;
                        // A "connect err" reply counts as failure without parsing; any other reply
                        // must be a JSON object, else (text that is not JSON too) it counts as
                        // failure as well.
                        if (string.Compare("connect err", result) != 0)
                        {
                            try { jobj = JsonConvert.DeserializeObject(result) as JObject; } catch (JsonException) { }
                            // Success requires a JSON object whose IsError field passes Check_Bool
                            // as false, for example {"IsError":false}.
                            if (jobj != null && !CheckData.Check_Bool(jobj["IsError"]))
                            {
                                success = true;
                            }
                        }

                        // The result is marshalled back to the main thread because Remove and the
                        // toast touch the page and its view model.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (!success)
                            {
                                // The same short failure toast is shown for both reject and
                                // accept, and the entry stays in the list.
                                DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                            }
                            else
                            {
                                Remove(sessionid);
                            }
                        });

                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("TransferRequestPage-Reject:" + ex.ToString());
                    }
                });

            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferRequestPage-Reject:" + ex.ToString());
            }
        }

        private void Accept(long sessionid)
        {
            try
            {

                Task.Run(() =>
                {
                    try
                    {
                        var success = false;
                        Dictionary<string, string> d = new Dictionary<string, string>();
                        d.Add("sessionids", sessionid.ToString());
                        string url = Config.ServerURL + "API/Client/oaction.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                        // Apart from the "accepttransferchat" command name and the log text, the
                        // request, parsing and outcome match Reject.
                        string result = RequestCommon.HttpGetData(url, "accepttransferchat", d);
                        JObject jobj = null;
                        string msg = string.Empty;
                        if (string.Compare("connect err", result) != 0)
                        {
                            try { jobj = JsonConvert.DeserializeObject(result) as JObject; } catch (JsonException) { }
                            if (jobj != null && !CheckData.Check_Bool(jobj["IsError"]))
                            {
                                success = true;
                            }
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (!success)
                            {
                                DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                            }
                            else
                            {
                                Remove(sessionid);
                            }
                        });

                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("TransferRequestPage-Accept:" + ex.ToString());
                    }
                });

            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferRequestPage-Accept:" + ex.ToString());
            }
        }
        private void Ignore(long sessionid)
        {
            try
            {
                // Nothing is sent to the server; the request is removed from the cache and the
                // list only.
                Remove(sessionid);
            }
            catch (Exception ex)
            {
                LogHelper.Log("TransferRequestPage-Ignore:" + ex.ToString());
            }
        }

        private void Remove(long sessionid)
        {
            // The entry is removed from the shared cache first, then from the bound list, so a
            // later LoadItems does not bring it back. This must run on the main thread.
            SessionCacheManager.RemoveTransferItem(m => m.sessionid == sessionid);
            ViewModel.RemoveFromList(sessionid);
            // After the last entry is removed, the count becomes 0, so the list hides and the tip
            // shows.
            transferList.IsVisible = ViewModel.TransferItems.Count > 0;
            labTip.IsVisible = ViewModel.TransferItems.Count == 0;
        }
        #endregion
    }
}
