/*
 * Shows a message whose content is a URL-encoded JSON object as grey "name: value" labels, one per
 * top-level property, in slContent. The message-taking constructor stores the message and builds
 * the labels; a payload that is not a JSON object hides the view, and parse failures are only
 * logged.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CollectMsgItem : StackLayout
	{
        MessageItem message;
        /// <summary>
        /// Init never runs here, so no labels appear.
        /// </summary>
        public CollectMsgItem ()
		{
			InitializeComponent ();
		}
        public CollectMsgItem(MessageItem msg)
        {
            InitializeComponent();
            this.message = msg;
            Init();
        }
        void Init()
        {
            try
            {
                // Clearing first keeps only this message's labels.
                slContent.Children.Clear();
                if (message == null)
                    return;
                string data = HttpUtility.UrlDecode(message.content);
                var jObj = JsonConvert.DeserializeObject(data) as JObject;
                if (jObj == null)
                {
                    this.IsVisible = false;
                    return;
                }
                var properties = jObj.Properties();
                foreach (var p in properties)
                {
                    Label l = new Label();
                    l.TextColor= Color.FromHex("#666");
                    // Each name and value is URL-decoded again; nested objects or arrays show as
                    // their JSON text.
                    l.Text = HttpUtility.UrlDecode(p.Name) + ": " + HttpUtility.UrlDecode(p.Value.ToString());
                    slContent.Children.Add(l);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("CollectMsgItem-Init:" + ex.ToString());
            }
        }
    }
}
