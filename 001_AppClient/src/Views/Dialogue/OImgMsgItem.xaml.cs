/*
 * Renders a received image message as a chat row and opens the image in a full page when tapped.
 * The constructor stores the message and auto-reply flag, then Init fills the header (sender or
 * fixed label plus HH:mm time) and adds a 100-wide aspect-fit Image built from the URL-decoded
 * content. Init and the tap handler apply the same URL rule, so the image shown and the one opened
 * share one address.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OImgMsgItem : StackLayout
    {
        MessageItem message;

        bool autoreply = false;

        public OImgMsgItem()
        {
            InitializeComponent();
        }

        public OImgMsgItem(MessageItem msg, bool auto = false)
        {
            InitializeComponent();

            this.autoreply = auto;
            this.message = msg;

            Init();
        }

        void Init()
        {
            try
            {
                if (this.message == null)
                    return;

                this.labName.Text = (this.autoreply ? "系统" : this.message.sendername) + " " + this.message.createtime.ToString("HH:mm");
                string content = System.Web.HttpUtility.UrlDecode(this.message.content);

                if (!content.StartsWith("http://") && !content.StartsWith("https://"))
                {
                    content = Config.UploadURL + content;
                }
                this.slContent.Children.Add(new Image()
                {
                    Source = content,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 100
                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("OImgMsgItem-Init:" + ex.ToString());
            }
        }

        private async void OnComponentTapped(object sender, EventArgs e)
        {
            try
            {
                if (this.message != null)
                {
                    string url = System.Web.HttpUtility.UrlDecode(this.message.content);
                    if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                    {
                        url = Config.UploadURL + url;
                    }
                    if (string.IsNullOrEmpty(url))
                    {
                        return;
                    }
                    PictureViewPage page = new PictureViewPage(url);
                    // The page is pushed onto this view's Navigation stack, and a tap while
                    // message is null does nothing.
                    await this.Navigation.PushAsync(page);
                }
            }
            catch (Exception ex)
            {
                // The handler is async void and nothing awaits it, so navigation errors are caught
                // and logged here.
                LogHelper.Log("OImgMsgItem-OnComponentTapped:" + ex.ToString());
            }
        }
    }
}
