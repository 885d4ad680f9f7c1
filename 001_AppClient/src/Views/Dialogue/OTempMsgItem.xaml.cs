/*
 * Renders a structured message as a title line followed by one line per name/value row, with the
 * sender and time in a header. The constructor that takes a message stores it and the reply flag,
 * then calls Init to build the labels. Init URL-decodes the content, parses it as a JSON object,
 * and fills slContent. If the content is not a JSON object, the whole item is hidden. Any failure
 * during parsing is logged, and whatever rows were added before it stay on screen.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTempMsgItem : StackLayout
    {
        /// <summary>
        /// Set only by the second constructor; the parameterless one leaves the item empty because
        /// it never calls Init.
        /// </summary>
        MessageItem message = null;
        bool autoreply = false;

        public OTempMsgItem()
        {
            InitializeComponent();
        }

        public OTempMsgItem(MessageItem msg, bool auto = false)
        {
            InitializeComponent();
            this.autoreply = auto;
            message = msg;
            Init();
        }

        void Init()
        {
            try
            {
                this.slContent.Children.Clear();
                if (message == null) return;
                // For an auto reply, the sender name is replaced by a fixed system label; the time
                // is shown as 24-hour hours and minutes.
                labName.Text = (autoreply ? "系统" : message.sendername) + " " + message.createtime.ToString("HH:mm");
                var contentstr = HttpUtility.UrlDecode(message.content);
                // A JSON array or a plain value makes the 'as' cast yield null rather than throw,
                // so that case takes the hidden branch below.
                var content_json = Newtonsoft.Json.JsonConvert.DeserializeObject(contentstr) as JObject;
                if (content_json == null)
                {
                    this.IsVisible = false;
                    return;
                }
                // A missing "title" makes ToString throw before anything is added, so the catch
                // logs it and the item shows no content.
                Label titlelabel = new Label()
                {
                    TextColor = Color.FromHex("#333"),
                    Text = content_json["title"].ToString()
                };
                this.slContent.Children.Add(titlelabel);
                string key = string.Empty;
                string value = string.Empty;
                foreach (JToken row in content_json["content"])
                {
                    // The cast throws on a row that is not an object; the rows already added are
                    // kept.
                    JObject json = (JObject)row;
                    key = CheckData.HtmlToText(CheckData.Check_String(json["name"]));
                    value = CheckData.HtmlToText(CheckData.Check_String(json["value"]));
                    Label msglabel = new Label()
                    {
                        TextColor = Color.FromHex("#666"),
                        Text = (string.IsNullOrEmpty(key) ? "" : key + "：") + value
                    };
                    this.slContent.Children.Add(msglabel);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("OTempMsgItem-Init:" + ex.ToString());
            }
        }
    }
}
