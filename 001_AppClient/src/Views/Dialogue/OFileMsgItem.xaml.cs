/*
 * Renders a received file message as a chat row: a header with the sender (or a fixed label for
 * automatic replies) and the HH:mm send time, and a body with a file name and formatted size read
 * from the message's other field. The message-taking constructor stores both inputs before calling
 * Init, which reads them; the parameterless constructor only loads the XAML.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OFileMsgItem : StackLayout
	{
        MessageItem message;

        bool autoreply = false;

        public OFileMsgItem()
		{
			InitializeComponent();
		}

        public OFileMsgItem(MessageItem msg, bool auto = false)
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

                if (string.IsNullOrEmpty(this.message.other))
                {
                    this.IsVisible = false;
                    return;
                }
                // other is read as name,size; for example "a.pdf,2048" shows a.pdf and the
                // CheckData text for 2048. With fewer than two parts the row is hidden, and any
                // parts after the second are ignored.
                string[] infos = this.message.other.Split(',');
                if (infos.Length < 2)
                {
                    this.IsVisible = false;
                    return;
                }
                this.labFileName.Text = infos[0];
                this.labFileSize.Text = CheckData.GetFileSize(CheckData.Check_Long(infos[1]));
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the row keeps whatever labels were set
                // before the exception.
                LogHelper.Log("OFileMsgItem-Init:" + ex.ToString());
            }
        }

        private void OnComponentTapped(object sender, EventArgs e)
        {

        }
    }
}
