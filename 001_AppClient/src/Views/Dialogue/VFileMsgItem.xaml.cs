/*
 * Renders a file attachment message from the comma-separated other field: the first part becomes
 * the file name and the second, read as a number, the displayed size. Absent or too-short other
 * values hide the item, and exceptions are logged.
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
    public partial class VFileMsgItem : StackLayout
    {
        private MessageItem message;

        public VFileMsgItem()
        {
            InitializeComponent();
        }
        public VFileMsgItem(MessageItem msg)
        {
            InitializeComponent();
            this.message = msg;
            Init();
        }
        private void Init() {
            try
            {
                if (message == null) { return; }
                var content = HttpUtility.UrlDecode(message.content);
                // The file details come from other, not from content.
                if (string.IsNullOrEmpty(message.other))
                {
                    this.IsVisible = false;
                    return;
                }
                var strArry = message.other.Split(',');
                // Example: "report.pdf,20480" gives the name "report.pdf" and a size text built
                // from 20480; any further parts are ignored.
                if (strArry.Length < 2)
                {
                    this.IsVisible = false;
                    return;
                }
                labFileName.Text = strArry[0];
                labFileSize.Text = CheckData.GetFileSize(CheckData.Check_Long(strArry[1]));
            }
            catch (Exception ex) {
                LogHelper.Log("VFileMsgItem-Init:" + ex.ToString());
            }
        }
    }
}
