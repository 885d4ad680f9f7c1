/*
 * Shows a message whose content is a URL-encoded JSON object describing a link, filling the title,
 * description and image views. The two-argument constructor stores the message and flag and calls
 * Init. Content that does not parse to a JSON object hides the item, and exceptions are logged.
 */
using System;
using System.Web;
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.MediaManager.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppClient.Views.Dialogue
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]	
     public partial class OImgTxtLinkMsgItem : StackLayout
    {
        MessageItem message;
        bool autoreply = false;
        public OImgTxtLinkMsgItem()
        {
            InitializeComponent();
        }

        public OImgTxtLinkMsgItem(MessageItem msg,bool auto=false)
        {
            InitializeComponent();
            autoreply = auto;
            message = msg;
            Init();
        }

        void Init()
        {
            try
            {
                if (message == null) return;

                 // The header uses the same format as the image-text item: the fixed label or the
                 // sender name, then the time as HH:mm.
                 labName.Text = (autoreply ? "系统" : message.sendername) + " " + message.createtime.ToString("HH:mm");

                var content = HttpUtility.UrlDecode(message.content);  

                // The "as" cast turns a JSON array or a plain value into null, which hides the
                // item below.
                var jObj = JsonConvert.DeserializeObject(content) as JObject;

                if (jObj == null)
                {
                    this.IsVisible = false;
                    return;
                }

                linkTitle.Text = CheckData.Check_String(jObj["Title"]);
                var description = CheckData.Check_String(jObj["Description"]);
                // Descriptions longer than 50 characters are cut to their first 50 with no
                // ellipsis, so an 80-character text shows characters 0 to 49.
                linkContent.Text = description.Length > 50 ? description.Substring(0, 50) : description;

                var imgURL = CheckData.Check_String(jObj["Imgurl"]);
                // An Imgurl containing "http" anywhere is used unchanged; any other value is
                // treated as relative and prefixed with Config.UploadURL.
                linkImage.Source = imgURL.IndexOf("http") == -1 ? (Config.UploadURL + imgURL) : imgURL;
            }
            catch (Exception cc)
            {
                LogHelper.Log("OImgTxtLinkMsgItem-Init:" + cc.ToString());
            }
        }
          
        void OnComponentTapped(object sender, EventArgs e) {
        }
    }
}
