/*
 * Shows a popup for one chosen reply. Send publishes that reply over MessagingCenter under the
 * fast-reply send key and then closes every open popup. Edit and Close close only this popup and
 * publish nothing.
 */
using AppClient.Code;
using AppClient.Code.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FastReplyMenuPage : PopupPage
    {
        /// <summary>
        /// Reply given at construction; OnSend sends it as the message payload.
        /// </summary>
        ReplyItem replyitem = null;
        public FastReplyMenuPage(ReplyItem reply)
        {
            InitializeComponent();
            this.replyitem = reply;
        }

        private void OnSend(Object sender, EventArgs e)
        {
            MessagingCenter.Send<FastReplyMenuPage, ReplyItem>(this, Consts.Message_FastReply_Send, this.replyitem);
            Navigation.PopAllPopupAsync();
        }

        private void OnEdit(Object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

        private async void OnClose(Object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }
    }
}
