/*
 * Renders a plain-text chat message by URL-decoding the message content and adding it as a single
 * white label to the slContent layout; failures are logged and leave that layout empty.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AppClient.Code.Common;
using AppClient.Code.Models;
using System.Web;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VDefaultMsgItem : StackLayout
    {
        private MessageItem message;

        public VDefaultMsgItem()
        {
            InitializeComponent();
        }
        public VDefaultMsgItem(MessageItem msg)
        {
            InitializeComponent();
            this.message = msg;
            Init();
        }

        private void Init() {
            try
            {
                // With no message, no label is added.
                if (message == null) { return; }
                var content = HttpUtility.UrlDecode(message.content);
                slContent.Children.Add(new Label() { Text = content,TextColor= Color.FromHex("#fff")});
            }
            catch (Exception ex) {
                LogHelper.Log("VDefaultMsgItem-Init:" + ex.ToString());
            }
          
        }
    }
}
