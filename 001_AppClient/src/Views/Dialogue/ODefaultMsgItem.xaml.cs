/*
 * Renders a placeholder for a message type that cannot be shown in the app. The header gives the
 * sender name and the HH:mm send time. One fixed-text grey label is then appended to slContent.
 * Exceptions are logged and the item stays visible.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ODefaultMsgItem : StackLayout
    {
        MessageItem message;

        bool autoreply = false;

        /// <summary>
        /// With this constructor Init never runs, so no header text or label is set.
        /// </summary>
        public ODefaultMsgItem()
        {
            InitializeComponent();
        }

        public ODefaultMsgItem(MessageItem msg, bool auto = false)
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

                labName.Text = message.sendername + " " + message.createtime.ToString("HH:mm");

                string _content = "不支持的消息，请在PC客服端查看";
                System.Web.HttpUtility.UrlDecode(message.content);

                Label _label = new Label()
                {
                    Text = _content,
                    TextColor = Color.FromHex("#333")
                };

                // Init runs once per instance, from the constructor only, so slContent receives
                // exactly one label.
                slContent.Children.Add(_label);

            }
            catch (System.Exception ex)
            {

                LogHelper.Log("ODefaultMsgItem-Init:" + ex.ToString());
            }
        }
    }
}
