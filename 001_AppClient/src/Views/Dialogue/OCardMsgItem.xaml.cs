/*
 * Renders a card-style chat message. The header shows the sender name, or a fixed label for
 * automatic replies, followed by the send time as HH:mm. The content is URL-decoded and parsed as
 * JSON. The card's title and image come from the object's Title and Imgurl keys. The card hides
 * itself when the content is not a JSON object or any step throws.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Web;
using Newtonsoft.Json.Linq;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OCardMsgItem : StackLayout
    {
        MessageItem message;
        bool autoreply = false;

        /// <summary>
        /// Leaves message null and skips Init, so the XAML-defined fields keep their defaults.
        /// </summary>
        public OCardMsgItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pass auto as true to replace the sender name in the header with the fixed label.
        /// </summary>
        public OCardMsgItem(MessageItem msg, bool auto = false)
        {
            InitializeComponent();
            autoreply = auto;
            message = msg;
            Init();
        }


        void Init()
        {
            try
            {
                if (message == null)
                    return;

                labName.Text = (autoreply ? "系统" : message.sendername) + " " + message.createtime.ToString("HH:mm");
                var _content = HttpUtility.UrlDecode(message.content);

                // The `as` cast yields null for any JSON that is not an object. For example,
                // content "%5B1%5D" decodes to "[1]", which parses to a JArray, so the card is
                // hidden instead of shown empty.
                var jo = JsonConvert.DeserializeObject(_content) as JObject;

                if (jo == null)
                {
                    this.IsVisible = false;
                    return;
                }

                cardTitle.Text = CheckData.Check_String(jo["Title"]);

                var _cardImage = CheckData.Check_String(jo["Imgurl"]);

                // 替换Url http=>https
                cardImage.Source = Device.RuntimePlatform=="iOS" ? _cardImage.Replace("http://", "https://"): _cardImage;

            }
            catch (System.Exception ex)
            {

                // Any decode or parse failure is logged and swallowed, and the card hides itself
                // as it does for content that is not a JSON object.
                LogHelper.Log("OCardMsgItem-Init:" + ex.ToString());
                this.IsVisible = false;
            }
        }
    }
}
