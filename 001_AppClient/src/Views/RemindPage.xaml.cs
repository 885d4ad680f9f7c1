/*
 * Settings page whose switch cells turn reminder options on or off, storing each choice as 1 or 0
 * in a Config property. Turning push on or off also sends the device token to the server's
 * resetdevicetoken action on a background task. When push is off, an empty token is sent instead.
 * Errors from the connection or from the server reply are only logged.
 */
using AppClient.Code;
using AppClient.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppClient.Code.Common;
using Newtonsoft.Json;

namespace AppClient.Views
{
    /// <summary>
    /// 消息提醒
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemindPage : ContentPage
    {
        /// <summary>
        /// Returns null if the BindingContext is ever set to some other type.
        /// </summary>
        RemindViewModel ViewModel => BindingContext as RemindViewModel;
        
        public RemindPage()
        {
            InitializeComponent();
            BindingContext = new RemindViewModel();
        }
        
        private void NewChatChanged(object sender, EventArgs e)
        {
            SwitchCell sc = sender as SwitchCell;
            // Each handler expects its sender to be a SwitchCell and stores On as 1 and off as 0.
            Config.NewChatRemind = sc.On ? 1 : 0;
        }
        private void NewMsgChanged(object sender, EventArgs e)
        {
            SwitchCell sc = sender as SwitchCell;
            Config.NewMsgRemind = sc.On ? 1 : 0;
        }
        private void ShakeChanged(object sender, EventArgs e)
        {
            SwitchCell sc = sender as SwitchCell;
            Config.ShakeRemind = sc.On ? 1 : 0;
        }
        private void PushChanged(object sender, EventArgs e)
        {
            SwitchCell sc = sender as SwitchCell;
            // Config.ReceivePush is set before the task starts, so the task reads the new value.
            Config.ReceivePush = sc.On ? 1 : 0;
            //重置推送ID
            Task.Run(() =>
            {
                try
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("devicetoken", Config.ReceivePush == 1 ? Config.DeviceToken : "");
                    // The tick count makes each request URL different.
                    string url = Config.ServerURL + "API/Client/oaction.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                    string r = RequestCommon.HttpGetData(url, "resetdevicetoken", dic);
                    JObject jo = null;
                    string error = string.Empty;
                    // A reply of "connect err" from HttpGetData is treated as a connection
                    // failure, and that text becomes the error.
                    if (string.Compare("connect err", r) != 0)
                    {
                        jo = JsonConvert.DeserializeObject(r) as JObject;
                        // Only a JSON object with IsError true gives an error, and its Msg is
                        // used; any other reply counts as success.
                        if (jo != null && CheckData.Check_Bool(jo["IsError"]))
                        {
                            error = CheckData.Check_String(jo["Msg"]);
                        }
                    }
                    else {
                        error = r;
                    }
                    if (!string.IsNullOrEmpty(error))
                    {
                        LogHelper.Log("RemindPage-PushChanged:error=" + error);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("RemindPage-PushChanged:" + ex.ToString());
                }
            });
        }
    }
}
