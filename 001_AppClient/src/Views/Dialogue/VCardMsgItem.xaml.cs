/*
 * Renders a card-style chat message: the message content is URL-decoded, parsed as a JSON object,
 * and its Title and Imgurl fields fill the title label and image. Missing or non-object content
 * hides the item, and any exception is logged rather than rethrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using AppClient.Code.Common;
using AppClient.Code.Models;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VCardMsgItem : StackLayout
    {
        private MessageItem message;

        public VCardMsgItem()
        {
            InitializeComponent();
        }
        public VCardMsgItem(MessageItem msg)
        {
            InitializeComponent();
            this.message = msg;
            Init();
        }

        private void Init()
        {
            try
            {
                // With no message, the item keeps its XAML defaults.
                if (message == null) { return; }
                var content = HttpUtility.UrlDecode(message.content);
                //继续解析
                var obj = JsonConvert.DeserializeObject(content) as JObject;
                // JSON arrays or plain values cast to null here, so the card hides itself.
                if (obj == null) {
                    this.IsVisible = false;
                    return;
                }
                cardTitle.Text = CheckData.Check_String(obj["Title"]);
                var cardImgUrl = CheckData.Check_String(obj["Imgurl"]);
                //解决IOS URL只支持https
                cardImage.Source = Device.RuntimePlatform == "iOS" ? cardImgUrl.Replace("http://", "https://") : cardImgUrl;
            }
            catch (Exception ex)
            {
                LogHelper.Log("VCardMsgItem-Init:" + ex.ToString());
            }

        }
    }
}
