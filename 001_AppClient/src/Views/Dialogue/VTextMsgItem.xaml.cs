/*
 * Shows a chat message by splitting its URL-decoded content into typed pieces with
 * CheckData.ConvertToContentList and stacking them in slContent. Pieces of kind 0 become white
 * labels, kinds 1 and 2 become images built from the piece's string, and any other kind is
 * skipped. A long press on mgv copies the message's decoded text to the clipboard and shows a
 * short toast. The copy comes from the whole message.content, not from the views that were built.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using AppClient.Res;
using System;
using System.Collections.Generic;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    /// <summary>
    /// 客服消息模板-文本
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VTextMsgItem : StackLayout
    {
        private MessageItem message;

        public VTextMsgItem()
        {
            InitializeComponent();
        }

        public VTextMsgItem(MessageItem msg)
        {
            InitializeComponent();

            message = msg;
            Init();

            // The handler is attached after Init and only in this constructor, so an item made
            // with the parameterless constructor ignores long presses.
            mgv.LongPressed += Mgv_LongPressed;
        }

        private void Mgv_LongPressed(object sender, EventArgs e)
        {
            if (message == null)
            {
                return;
            }

            string text = CheckData.HtmlToText(HttpUtility.UrlDecode(message.content));
            // If the message has no text, for example one made only of images, nothing is copied
            // and no toast appears.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Clipboard and toast come from platform implementations found through
            // DependencyService.
            DependencyService.Get<IClipboardService>().CopyToClipboard(text);
            DependencyService.Get<IToast>().ShortAlert(Main.String69);
        }

        private void Init()
        {
            try
            {
                if (message == null) return;

                string content = HttpUtility.UrlDecode(message.content);

                List<MessageContentItem> list = CheckData.ConvertToContentList(content);
                // A null or empty list adds nothing, so the item stays blank.
                if (list != null && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        if (item.kind == 0)
                        {
                            //文本
                            slContent.Children.Add(new Label()
                            {
                                Text = item.content,
                                TextColor = Color.FromHex("#fff"),
                            });
                        }
                        else if (item.kind == 1)
                        {
                            //图片
                            slContent.Children.Add(new Image()
                            {
                                Source = item.content
                            });
                        }
                        else if (item.kind == 2)
                        {
                            //语音
                            
                            slContent.Children.Add(new Image()
                            {
                                Source = item.content
                            });
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception stops adding pieces, and the ones already added remain.
                LogHelper.Log("VTextMsgItem-Init:" + ex.ToString());
            }

        }

    }
}
