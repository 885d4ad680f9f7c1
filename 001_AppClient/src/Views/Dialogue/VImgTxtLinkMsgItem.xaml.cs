/*
 * Shows a link-card message from URL-decoded JSON with Title, Description and Imgurl fields,
 * filling the linkTitle, linkContent and linkImage controls, and hides the card when the content
 * does not parse to a JSON object.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppClient.Views.Dialogue
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VImgTxtLinkMsgItem : StackLayout
	{
		AppClient.Code.Models.MessageItem message;
		
		public VImgTxtLinkMsgItem ()
		{
			InitializeComponent ();
		}
		public VImgTxtLinkMsgItem (AppClient.Code.Models.MessageItem msg)
		{
			InitializeComponent ();
			this.message = msg;
			Init ();
		}
		void Init ()
		{
			try
			{
				if (message == null)
					return;
				var content = System.Web.HttpUtility.UrlDecode (message.content);
				Newtonsoft.Json.Linq.JObject jObj = Newtonsoft.Json.JsonConvert.DeserializeObject (content) as Newtonsoft.Json.Linq.JObject;
				if (jObj == null)
				{
					this.IsVisible = false;
					return;
				}
				linkTitle.Text = AppClient.Code.Common.CheckData.Check_String (jObj ["Title"]);
				string description = AppClient.Code.Common.CheckData.Check_String (jObj ["Description"]);
				// Descriptions longer than 50 characters are cut to their first 50, so an
				// 80-character text shows only characters 0 to 49, with no ellipsis added.
				linkContent.Text = description != null && description.Length > 50 ? description.Substring (0, 50) : description;
				string imgurl = AppClient.Code.Common.CheckData.Check_String (jObj ["Imgurl"]);
				// An Imgurl containing "http" anywhere is used unchanged; otherwise it is treated
				// as a path under Config.UploadURL.
				linkImage.Source = imgurl.IndexOf ("http") == -1 ? AppClient.Code.Config.UploadURL + imgurl : imgurl;
			}
			catch (Exception ex)
			{
				AppClient.Code.Common.LogHelper.Log ("VImgTxtLinkMsgItem-Init:" + ex.ToString ());
			}
		}
	}
}
