/*
 * Turns a message whose content is URL-encoded JSON into a title line and one line per name/value
 * entry, all stacked in slContent. Only the constructor that takes a message builds anything: it
 * stores the flag and the message, then calls Init, so both fields must be set before Init runs.
 * If the decoded text is JSON but not an object, the whole item is hidden. Any exception while
 * building is logged, and the labels already added stay on screen.
 */
using System;
using System.Web;
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    /// <summary>
    /// 客服消息模板-临时会话
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VTempMsgItem : StackLayout
    {
        private MessageItem message;
        private bool autoreply = false;

        public VTempMsgItem()
        {
            InitializeComponent();
        }

        public VTempMsgItem(MessageItem msg, bool auto = false)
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
                // Clearing first means slContent holds only the rows for this message.
                slContent.Children.Clear();

                // A null message leaves the item empty but still visible.
                if (message == null) return;

                string content = HttpUtility.UrlDecode(message.content);

                // The "as JObject" cast gives null for a JSON array or scalar, which hides the
                // item. Text that is not valid JSON throws instead and ends in the catch block.
                JObject contentJ = JsonConvert.DeserializeObject(content) as JObject;
                if (contentJ == null)
                {
                    this.IsVisible = false;//不显示
                    return;
                }

                Label titleLabel = new Label();
                titleLabel.TextColor = Color.FromHex("#333");
                // If "title" is missing, the indexer returns null and ToString throws, so no
                // labels are added at all.
                titleLabel.Text = contentJ["title"].ToString();
                slContent.Children.Add(titleLabel);

                string name = string.Empty;
                string value = string.Empty;
                foreach (var item in contentJ["content"])
                {
                    // An entry that is not an object makes this cast throw, which drops that entry
                    // and every entry after it.
                    JObject jo = (JObject)item;
                    name = CheckData.HtmlToText(CheckData.Check_String(jo["name"]));
                    value = CheckData.HtmlToText(CheckData.Check_String(jo["value"]));

                    Label valueLabel = new Label();
                    valueLabel.TextColor = Color.FromHex("#666");
                    // For example, name "Phone" and value "123" give "Phone：123" with a full-width
                    // colon. An empty name gives just "123".
                    valueLabel.Text = (string.IsNullOrEmpty(name) ? "" : (name + "：")) + value;

                    slContent.Children.Add(valueLabel);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("VTempMsgItem-Init:" + ex.ToString());
            }

        }

    }
}
