/*
 * Shows one video message in a dialogue. The constructor stores the message and the auto-reply
 * flag, and then Init fills the sender/time label and the thumbnail from the message content. That
 * content is URL-decoded JSON. A tap parses the same content again to open its "video" URL in a
 * VideoPage. If the content is not a JSON object, the item is hidden.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OVideoMsgItem : StackLayout
    {
        MessageItem message;
        bool autoreply = false;
        /// <summary>
        /// With this constructor the message stays null, so Init never runs and a tap does nothing.
        /// </summary>
        public OVideoMsgItem()
        {
            InitializeComponent();
        }
        public OVideoMsgItem(MessageItem msg, bool auto = false)
        {
            InitializeComponent();
            autoreply = auto;
            message = msg;
            Init();
        }

        private void Init()
        {
            try
            {
                if (message == null)
                    return;
                // For auto-replies a fixed label replaces the sender name. The time is shown on a
                // 24-hour clock, for example "14:05".
                labName.Text = (autoreply?"系统":message.sendername) + " " + message.createtime.ToString("HH:mm");

                string cont = HttpUtility.UrlDecode(message.content);
                // A JSON array or scalar gives null through "as JObject" and hides the item. Text
                // that is not JSON throws, so the catch logs it and the item stays visible with
                // only the name label set.
                JObject jObj = JsonConvert.DeserializeObject(cont) as JObject;
                if (jObj == null)
                {
                    IsVisible = false;
                    return;
                }
                vImg.Source = CheckData.Check_String(jObj["image"]);
            }
            catch (Exception ex)
            {
                LogHelper.Log("OVideoMsgItem-Init:" + ex.ToString());
            }
        }


        private async void OnComponentTapped(object sender, EventArgs e)
        {
            try
            {
                if (message != null)
                {
                    string url = string.Empty;
                    // The content is decoded and parsed again here because Init keeps no copy of
                    // the parsed object.
                    string content = HttpUtility.UrlDecode(message.content);
                    JObject jobj = JsonConvert.DeserializeObject(content) as JObject;
                    if(jobj!=null)
                    {
                        url = CheckData.Check_String(jobj["video"]);
                    }
                    // If the "video" key is missing or empty, the tap is ignored.
                    if (string.IsNullOrEmpty(url))
                    {
                        return;
                    }
                    VideoPage page = new VideoPage(url);
                    await Navigation.PushAsync(page);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("OVideoMsgItem-OnComponentTapped:" + ex.ToString());
            }
        }
    }
}
