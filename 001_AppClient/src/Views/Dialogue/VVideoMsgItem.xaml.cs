/*
 * Shows a video message as a preview image and opens a VideoPage when the item is tapped. Init and
 * OnComponentTapped each decode and parse the same URL-encoded JSON separately. Init reads "image"
 * into vImg, and the tap handler reads "video". A JSON value that is not an object hides the item,
 * while invalid JSON only gets logged and leaves the item visible.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    /// <summary>
    /// 客服消息模板-视频
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VVideoMsgItem : StackLayout
    {
        private MessageItem message;

        public VVideoMsgItem()
        {
            InitializeComponent();
        }

        public VVideoMsgItem(MessageItem msg)
        {
            InitializeComponent();

            message = msg;
            Init();

        }

        private void Init()
        {
            try
            {
                if (message == null) return;

                string content = HttpUtility.UrlDecode(message.content);

                // The "as JObject" cast turns a JSON array or scalar into null. Malformed text
                // throws instead.
                JObject contentJ = JsonConvert.DeserializeObject(content) as JObject;
                if (contentJ == null)
                {
                    this.IsVisible = false;//不显示
                    return;
                }

                vImg.Source = CheckData.Check_String(contentJ["image"]);

            }
            catch (Exception ex)
            {
                LogHelper.Log("VVideoMsgItem-Init:" + ex.ToString());
            }

        }

        /// <summary>
        /// The method is async void, so the try block is the only place where parsing or navigation
        /// failures are caught and logged.
        /// </summary>
        async void OnComponentTapped(object sender, EventArgs e)
        {
            try
            {
                if (message == null) return;

                string url = string.Empty;
                string content = HttpUtility.UrlDecode(message.content);
                JObject jobj = JsonConvert.DeserializeObject(content) as JObject;

                // A content value that is not an object leaves url empty, so the tap does nothing.
                if (jobj != null)
                {
                    url = CheckData.Check_String(jobj["video"]);
                }

                if (string.IsNullOrEmpty(url))
                {
                    return;
                }

                VideoPage page = new VideoPage(url);

                // The page is pushed on the navigation stack of the page that holds this item, and
                // the handler returns once the push completes.
                await this.Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                LogHelper.Log("VVideoMsgItem-OnComponentTapped:" + ex.ToString());
            }

        }
    }
}
