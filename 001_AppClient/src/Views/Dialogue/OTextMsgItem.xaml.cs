/*
 * Renders a chat message that mixes text and images, and lets the user copy its text with a long
 * press. The constructor that takes a message runs Init first to build the content, then attaches
 * the long-press handler. Init URL-decodes the content and splits it into parts with
 * CheckData.ConvertToContentList. Each part is added to slContent in order, by kind: text, full
 * image or small image. The long-press handler works from the raw content again, not from the
 * parsed parts. Exceptions during Init are logged rather than raised.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTextMsgItem : StackLayout
    {
        /// <summary>
        /// Null when the parameterless constructor is used; both Init and the long-press handler
        /// then return early.
        /// </summary>
        MessageItem message = null;
        bool autoreply = false;

        public OTextMsgItem()
        {
            InitializeComponent();
        }

        public OTextMsgItem(MessageItem msg, bool auto = false)
        {
            InitializeComponent();
            this.autoreply = auto;
            message = msg;
            Init();
            mgv.LongPressed += Mgv_LongPressed;
        }
        /// <summary>
        /// Copies the decoded content, with HTML stripped, to the clipboard through the platform
        /// clipboard service and shows a short toast. When nothing is left after stripping, it
        /// neither copies nor shows the toast.
        /// </summary>
        private void Mgv_LongPressed(object sender, EventArgs e)
        {
            if (message == null) return;
            var msgstr = CheckData.HtmlToText(HttpUtility.UrlDecode(message.content));
            if (string.IsNullOrEmpty(msgstr))
            {
                return;
            }
            DependencyService.Get<IClipboardService>().CopyToClipboard(msgstr);
            DependencyService.Get<IToast>().ShortAlert(Res.Main.String69);
        }

        void Init()
        {
            try
            {
                if (message == null) return;

                labName.Text = (autoreply ? "系统" : message.sendername) + " " + message.createtime.ToString("HH:mm");
                var contentstr = HttpUtility.UrlDecode(message.content);
                var contentlist = CheckData.ConvertToContentList(contentstr);
                // A null or empty list leaves slContent empty, while the header label is still
                // set.
                if (contentlist != null && contentlist.Count > 0)
                {
                    foreach (var item in contentlist)
                    {
                        // Kind 0 is text, kind 1 is an image at natural size, and kind 2 is an
                        // image 100 units wide that keeps its aspect ratio; any other kind is
                        // skipped.
                        if (item.kind == 0)
                        {
                            this.slContent.Children.Add(new Label()
                            {
                                Text = item.content,
                                TextColor = Color.FromHex("#333")
                            });
                        }
                        else if (item.kind == 1)
                        {
                            this.slContent.Children.Add(new Image()
                            {
                                Source = (item.content.StartsWith("http://") || item.content.StartsWith("https://")) ? item.content : Config.UploadURL + item.content,
                            });
                        }
                        else if (item.kind == 2)
                        {
                            this.slContent.Children.Add(new Image()
                            {
                                Source = (item.content.StartsWith("http://") || item.content.StartsWith("https://")) ? item.content : Config.UploadURL + item.content,
                                WidthRequest = 100,
                                Aspect = Aspect.AspectFit
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("OTextMsgItem-Init:" + ex.ToString());
            }
        }

        void OnComponentTapped(object sender, EventArgs e)
        {
        }
    }
}
