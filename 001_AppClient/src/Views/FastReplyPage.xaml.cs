/*
 * Hosts the fast-reply tabs and passes a reply sent from FastReplyMenuPage on to the
 * OnSendFastReply handler. It listens for that send message only while it is shown. After each
 * reply it passes on, it pops itself from the navigation stack.
 */
using AppClient.Code;
using AppClient.Code.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FastReplyPage : TabbedPage
    {
        public event OnSendFastReplyHandler OnSendFastReply;

        public FastReplyPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<FastReplyMenuPage, ReplyItem>(this, Consts.Message_FastReply_Send, Msg_FastReplySend, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here means that sends made while this page is hidden are ignored.
            MessagingCenter.Unsubscribe<FastReplyMenuPage, ReplyItem>(this, Consts.Message_FastReply_Send);
        }

        void Msg_FastReplySend(FastReplyMenuPage sender, ReplyItem reply)
        {
            // With no handler attached the reply is dropped, but the page still pops.
            if (this.OnSendFastReply != null)
            {
                this.OnSendFastReply(reply);
            }
            Navigation.PopAsync();
        }        

    }
}
