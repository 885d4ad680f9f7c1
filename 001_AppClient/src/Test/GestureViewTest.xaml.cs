/*
 * Builds a test page showing a single sample text message item in the messageContent container.
 */
using AppClient.Code.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestureViewTest : ContentPage
    {
        public GestureViewTest()
        {
            InitializeComponent();
            var item = new MessageItem();
            item.createtime = DateTime.Now;
            item.nickname = item.sendername = "我是超人";
            item.content = "复制数据测试一下！复制数据测试一下！复制数据测试一下！复制数据测试一下！";
            // Wraps the sample item in an OTextMsgItem and appends it to the container.
            messageContent.Children.Add(new Views.Dialogue.OTextMsgItem(item, true));
        }
    }
}
