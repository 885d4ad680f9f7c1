/*
 * Shows a popup of actions for one chat session and sends the chosen action to the server. The
 * constructor stores the session, and OnAppearing reveals only the buttons that match its status.
 * Each handler checks that status again before acting, so a click that doesn't fit the status does
 * nothing. Accept, reject and shut close the popup first. Then, on a background thread, they call
 * the same oaction endpoint with a different action name and the session id, reset the cached
 * session when the server reports an error other than "server error", and toast a failure on the
 * main thread. Transfer instead opens a TransferPage on the main navigation.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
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
    public partial class DialogueMenuPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Null when the page is opened without a session. Each action handler then returns at
        /// once, and OnAppearing throws on the status read and only logs it, after the optional
        /// buttons are already hidden.
        /// </summary>
        private DummySessionItem Session = null;
        
        public DialogueMenuPage(DummySessionItem session = null)
        {
            InitializeComponent();
            Session = session;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // All actions and their separators start hidden; only those valid for the
                // session's status are switched back on, so a status outside 2 to 5 leaves just
                // the cancel button.
                btnShut.IsVisible = bv1.IsVisible = btnAccept.IsVisible = bv2.IsVisible = btnReject.IsVisible = bv3.IsVisible = btnTransfer.IsVisible = false;
                // Example: status 3 shows shut with its separator plus transfer, while status 4
                // shows only shut and its separator.
                if (Session.status == 3 || Session.status == 4)
                {
                    btnShut.IsVisible = bv1.IsVisible = true;
                    if (Session.status == 3)
                    {
                        btnTransfer.IsVisible = true;
                    }
                }
                else if (Session.status == 5)
                {
                    // Status 5 offers accept.
                    btnAccept.IsVisible = bv2.IsVisible = true;
                }
                else if (Session.status == 2)
                {
                    btnAccept.IsVisible = bv2.IsVisible = true;
                    // Status 2 is the only one that offers both accept and reject, each with its
                    // separator.
                    btnReject.IsVisible = bv3.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialogueMenuPage-OnAppearing:" + ex.ToString());
            }
        }
        private void OnTransfer(object sender, EventArgs e)
        {
            if (Session == null || Session.status!=3)
                return;
            // The popup is dismissed without awaiting, so the push below starts while it is still
            // closing.
            Navigation.PopPopupAsync();
            try
            {
                // PushAsync isn't awaited either, so only exceptions thrown before it returns its
                // task reach the catch below.
                Application.Current.MainPage.Navigation.PushAsync(new TransferPage(Session));
            }
            catch(Exception ex)
            {
                LogHelper.Log("DialogueMenuPage-OnTransfer:" + ex.ToString());
            }
        }
        private void OnAccept(object sender, EventArgs e)
        {
            // Repeats the rule from OnAppearing (accept only for status 2 or 5), so the request is
            // sent only for a status that showed the button.
            if (Session == null || (Session.status != 2 && Session.status != 5))
            {
                return;
            }
            Navigation.PopPopupAsync();
            // The HTTP call runs off the UI thread, and the page's Session field is read from
            // inside this background task.
            Task.Run(() =>
            {
                try
                {
                    Dictionary<string, string> parameter = new Dictionary<string, string>();
                    parameter.Add("sessionid", Session.sessionid.ToString());
                    // The tick count makes each request URL differ from the last one; the action
                    // name and the session id are passed to HttpGetData separately.
                    string api = Config.ServerURL + "API/Client/oaction.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                    string responseStr = RequestCommon.HttpGetData(api, "acceptchat", parameter);
                    bool success = false;
                    JObject ret = null;
                    string errmsg = string.Empty;
                    // string.Compare returns 0 on equality, so a "connect err" reply skips parsing
                    // and leaves success false, which ends in the toast below.
                    if (string.Compare("connect err", responseStr) != 0)
                    {
                        // A reply that isn't a JSON object leaves ret null or throws, so the
                        // lookup below fails into the catch, where the error is only logged and no
                        // toast is shown.
                        ret = JsonConvert.DeserializeObject(responseStr) as JObject;
                        bool iserr = CheckData.Check_Bool(ret["IsError"]);
                        if (!iserr)
                        {
                            success = true;
                        }
                        else
                        {
                            errmsg = CheckData.Check_String(ret["Msg"]);
                            // Any error message other than "server error" is passed with the
                            // session id to SessionCacheManager.ResetSession, while a "server
                            // error" reply leaves the cache as it is. Both cases still show the
                            // failure toast.
                            if (string.Compare("server error", errmsg) != 0)
                            {
                                SessionCacheManager.ResetSession(Session.sessionid, errmsg);
                            }
                        }
                    }
                    // The toast must be raised on the main thread. On success nothing is shown,
                    // because the popup is already closed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!success)
                        {
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Log("DialogueMenuPage-OnAccept:" + ex.ToString());
                }
            });
        }
        /// <summary>
        /// Mirrors OnAccept with the "refusechat" action and is allowed only for status 2; its log
        /// tag reads OnRefuse.
        /// </summary>
        private void OnReject(object sender, EventArgs e)
        {
            if (Session == null || Session.status != 2)
            {
                return;
            }
            Navigation.PopPopupAsync();
            Task.Run(() =>
            {
                try
                {
                    Dictionary<string, string> parameter = new Dictionary<string, string>();
                    parameter.Add("sessionid", Session.sessionid.ToString());
                    string api = Config.ServerURL + "API/Client/oaction.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                    string responseStr = RequestCommon.HttpGetData(api, "refusechat", parameter);
                    bool success = false;
                    JObject ret = null;
                    string errmsg = string.Empty;
                    if (string.Compare("connect err", responseStr) != 0)
                    {
                        ret = JsonConvert.DeserializeObject(responseStr) as JObject;
                        bool iserr = CheckData.Check_Bool(ret["IsError"]);
                        if (!iserr)
                        {
                            success = true;
                        }
                        else
                        {
                            errmsg = CheckData.Check_String(ret["Msg"]);
                            if (string.Compare("server error", errmsg) != 0)
                            {
                                SessionCacheManager.ResetSession(Session.sessionid, errmsg);
                            }
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!success)
                        {
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Log("DialogueMenuPage-OnRefuse:" + ex.ToString());
                }
            });
        }
        /// <summary>
        /// Mirrors OnAccept with the "closechat" action and runs only when the session's status is
        /// 3.
        /// </summary>
        private void OnShut(object sender, EventArgs e)
        {
            if (Session == null || Session.status != 3)
            {
                return;
            }
            Navigation.PopPopupAsync();
            Task.Run(() =>
            {
                try
                {
                    Dictionary<string, string> parameter = new Dictionary<string, string>();
                    parameter.Add("sessionid", Session.sessionid.ToString());
                    string api = Config.ServerURL + "API/Client/oaction.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                    string responseStr = RequestCommon.HttpGetData(api, "closechat", parameter);
                    bool success = false;
                    JObject ret = null;
                    string errmsg = string.Empty;
                    if (string.Compare("connect err", responseStr) != 0)
                    {
                        ret = JsonConvert.DeserializeObject(responseStr) as JObject;
                        bool iserr = CheckData.Check_Bool(ret["IsError"]);
                        if (!iserr)
                        {
                            success = true;
                        }
                        else
                        {
                            errmsg = CheckData.Check_String(ret["Msg"]);
                            if (string.Compare("server error", errmsg) != 0)
                            {
                                SessionCacheManager.ResetSession(Session.sessionid, errmsg);
                            }
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!success)
                        {
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Log("DialogueMenuPage-OnShut:" + ex.ToString());
                }
            }); 
        }
        /// <summary>
        /// The cancel button: unlike the action handlers it awaits the popup removal, and it needs
        /// no session.
        /// </summary>
        async private void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(); 
        }
	}
}
