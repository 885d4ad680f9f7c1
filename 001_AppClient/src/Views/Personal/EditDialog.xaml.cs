/*
 * Popup that edits one profile field, chosen by Act: 0 is the operator name, 1 is the friendly
 * name and 2 is the signature. The caller sets Act, the title, the placeholder and the starting
 * text before showing it. On confirm the popup closes itself, shows a waiting popup and sends the
 * trimmed text to the server's setting endpoint on a background thread. It then either shows a
 * toast or broadcasts the change through MessagingCenter, and clears every popup.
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

namespace AppClient.Views.Personal
{
    /// <summary>
    /// 编辑对话框
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Defaults to 0, so the dialog edits the operator name unless the caller sets Act.
        /// </summary>
        int act = 0;

        #region property
        /// <summary>
        /// The write-only properties below push values straight into the XAML controls, so they
        /// only work after the constructor has run InitializeComponent.
        /// </summary>
        public string DialogTitle
        {
            set {
                labtitle.Text = value;
            }
        }

        public string InputPlaceholder
        {
            set
            {
                txtinput.Placeholder = value;
            }
        }

        public int Act
        {
            set
            {
                act = value;
            }
            get
            {
                return act;
            }
        }

        public string InputText
        {
            set
            {
                txtinput.Text = value;
            }
        }
        #endregion


        public EditDialog()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing on appearing puts the cursor in the field as soon as the popup shows.
            txtinput.Focus();
        }

        private async void OnConfirm(object sender, EventArgs e)
        {
            try
            {
                // Input that is empty or only whitespace does nothing, and the dialog stays open.
                if (!string.IsNullOrEmpty(txtinput.Text.Trim()))
                {
                    // This dialog is popped before the waiting page is pushed, so only the waiting
                    // page is on screen while the request runs.
                    await Navigation.PopPopupAsync(true);
                    await Navigation.PushPopupAsync(new WaittingPage("正在保存，请稍等..."), true);
                    if (Act == 0)
                    {
                        var val = await EditName(txtinput.Text.Trim());
                        if (!val.Item1)
                        {
                            // The server's Msg returned in the tuple is not shown; a failure
                            // always gets the same fixed toast.
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                        else
                        {
                            // Subscribers get the field code and the trimmed text, so one message
                            // type serves all three fields.
                            MessagingCenter.Send(this, Consts.Message_Personal_Update, Tuple.Create<int, object>(Act, txtinput.Text.Trim()));
                        }
                    }
                    else if (Act == 1)
                    {
                        // A friendly name and a signature both go through the self-card update and
                        // differ only in the dictionary key sent.
                        var value = await EditSelfCard(new Dictionary<string, object> { { "friendlyname", txtinput.Text.Trim() } });
                        if (!value.Item1)
                        {
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                        else
                        {
                            MessagingCenter.Send(this, Consts.Message_Personal_Update, Tuple.Create<int, object>(Act, txtinput.Text.Trim()));
                        }
                    }
                    else if (Act == 2)
                    {
                        var value = await EditSelfCard(new Dictionary<string, object> { { "signature", txtinput.Text.Trim() } });
                        if (!value.Item1)
                        {
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                        else
                        {
                            MessagingCenter.Send(this, Consts.Message_Personal_Update, Tuple.Create<int, object>(Act, txtinput.Text.Trim()));
                        }
                    }
                    // This removes the waiting page on every path, including an Act outside 0 to
                    // 2, where no request is made.
                    await Navigation.PopAllPopupAsync(true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. If one occurs after the waiting page is pushed, that
                // page is left on screen.
                LogHelper.Log("EditDialog-OnConfirm:" + ex.ToString());
            }
        }

        async Task<Tuple<bool, string>> EditName(string name)
        {
            // The HTTP helpers are run in Task.Run, which keeps the request off the UI thread. The
            // awaits in OnConfirm then continue the navigation calls.
            return await Task.Run(() =>
            {
                // The _t query value holds the current tick count, so each request URL differs
                // from the last one.
                string url = string.Format("{0}API/Client/setting.ashx?accountid={1}&_t={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
                string result = RequestCommon.HttpGetData(url, "editname", new Dictionary<string, string> { { "operatorname", name } });
                bool isok = false;
                JObject json = null;
                string msg = string.Empty;
                // The helper returns the literal "connect err" when it cannot reach the server. In
                // that case msg stays empty and the result is a failure.
                if (string.Compare("connect err", result) != 0)
                {
                    // A body that is not valid JSON, or not an object, leaves json null and falls
                    // to the failure branch.
                    try { json = JsonConvert.DeserializeObject(result) as JObject; } catch (JsonException) { }
                    // Success means a JSON object whose IsError Check_Bool reads as false. Otherwise
                    // the server's Msg, if any, is passed back in the tuple.
                    if (json != null && CheckData.Check_Bool(json["IsError"]) == false)
                    {
                        isok = true;
                    }
                    else
                    {
                        msg = CheckData.Check_String(json?["Msg"]);
                    }
                }
                if (isok)
                {
                    // The locally stored operator name changes only after the server accepts it.
                    Config.OperatorName = name;
                    return Tuple.Create<bool, string>(true, string.Empty);
                }
                else
                {
                    return Tuple.Create<bool, string>(false, msg);
                }
            });
        }

        async Task<Tuple<bool, string>> EditSelfCard(Dictionary<string, object> dicdata)
        {
            return await Task.Run(() =>
            {
                string url = string.Format("{0}API/Client/setting.ashx?accountid={1}&_t={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
                // This uses the advanced helper because the payload values are typed as object
                // rather than string.
                string result = RequestCommon.HttpGetDataAdv(url, "updateselfcard", dicdata);
                bool isok = false;
                JObject json = null;
                string msg = string.Empty;
                if (string.Compare("connect err", result) != 0)
                {
                    try { json = JsonConvert.DeserializeObject(result) as JObject; } catch (JsonException) { }
                    // Success is judged by the same IsError rule as in EditName.
                    if (json != null && CheckData.Check_Bool(json["IsError"]) == false)
                    {
                        isok = true;
                    }
                    else
                    {
                        msg = CheckData.Check_String(json?["Msg"]);
                    }
                }
                if (isok)
                {
                    // On success, the same key/value pairs sent to the server are applied to the
                    // cached record for the current operator. This keeps local data in line
                    // without another fetch.
                    OperatorCacheManager.UpdateCacheModel<DummyOperatorItem>(dicdata, Config.OperatorID);
                    return Tuple.Create<bool, string>(true, string.Empty);
                }
                else
                {
                    return Tuple.Create<bool, string>(false, msg);
                }
            });
        }
    }
}
