/*
 * Shows an image message in a dialogue: the message content is URL-decoded, made into an absolute
 * address and shown as a 100-wide image, and tapping opens the same address in a PictureViewPage.
 * Both steps rebuild the address the same way from the stored message, so only the constructor
 * that takes a message makes either step do anything.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppClient.Views.Dialogue
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VImgMsgItem : StackLayout
	{
		AppClient.Code.Models.MessageItem message;
		
		public VImgMsgItem ()
		{
			InitializeComponent ();
		}
		public VImgMsgItem (AppClient.Code.Models.MessageItem msg)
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
				var url = System.Web.HttpUtility.UrlDecode (message.content);
				if (!url.StartsWith ("http://") && !url.StartsWith ("https://"))
				{
					url = AppClient.Code.Config.UploadURL + url;
				}
				var img = new Image () { Source = url, Aspect = Aspect.AspectFit };
				img.WidthRequest = 100;
				slContent.Children.Add (img);
			}
			catch (Exception ex)
			{
				AppClient.Code.Common.LogHelper.Log ("VImgMsgItem-Init:" + ex.ToString ());
			}
		}
		async void OnComponentTapped (object sender, EventArgs e)
		{
			try
			{
				if (message == null)
					return;
				var url = System.Web.HttpUtility.UrlDecode (message.content);
				if (!url.StartsWith ("http://") && !url.StartsWith ("https://"))
				{
					url = AppClient.Code.Config.UploadURL + url;
				}
				if (string.IsNullOrEmpty (url))
					return;
				PictureViewPage page = new PictureViewPage (url);
				await this.Navigation.PushAsync (page);
			}
			catch (Exception ex)
			{
				AppClient.Code.Common.LogHelper.Log ("VImgMsgItem-OnComponentTapped:" + ex.ToString ());
			}
		}
	}
}
