/*
 * Renders a multi-article image-and-text message from URL-decoded JSON, which is an array of
 * objects each carrying appid, filename and title. The first entry becomes a large cover image
 * with its title on a dark translucent band laid over the image's lower edge. Every later entry
 * becomes a compact row with its title on the left and a small thumbnail on the right. All pieces
 * are appended in array order to slImgTxt, and the whole view hides itself when there is nothing
 * to show.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppClient.Views.Dialogue
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VImgTxtItem : StackLayout
	{
		AppClient.Code.Models.MessageItem message;
		
		public VImgTxtItem ()
		{
			InitializeComponent ();
		}
		public VImgTxtItem (AppClient.Code.Models.MessageItem msg)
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
                var content = System.Web.HttpUtility.UrlDecode(message.content);
                if (string.IsNullOrEmpty(content))
                {
                    this.IsVisible = false;
                    return;
                }
                // Content that parses to something other than an array, such as a single object,
                // gives null from the as-cast and hides the view just like an empty array.
                Newtonsoft.Json.Linq.JArray jarr = Newtonsoft.Json.JsonConvert.DeserializeObject(content) as Newtonsoft.Json.Linq.JArray;
                if (jarr == null || jarr.Count == 0)
                {
                    this.IsVisible = false;
                    return;
                }
                int index = 0;
                string image_path ="http://"+AppClient.Code.Config.MPHost +"/account/"+AppClient.Code.Config.AccountID+"/";
                // Each element is cast to JObject, so an element that is not an object throws, the
                // catch logs it, and any rows added before it stay on screen.
                foreach (Newtonsoft.Json.Linq.JObject jObj in jarr)
                {
                    if (index == 0)
                    {
                        var img = new Image()
                        {
                            Source = image_path + AppClient.Code.Common.CheckData.Check_String(jObj["appid"]) + "/image/" + AppClient.Code.Common.CheckData.Check_String(jObj["filename"])
                        };
                        img.BackgroundColor = Color.FromHex("#fff");
                        img.WidthRequest = 200;
                        img.HeightRequest = 200;
                        slImgTxt.Children.Add(img);
                        var st =new StackLayout();
                        st.BackgroundColor = Color.FromHex("#000");
                        // The negative top margin pulls the band up by 41 units so it overlaps the
                        // bottom of the 200-high cover image instead of sitting below it.
                        st.Margin = new Thickness(0, -41, 0, 0);
                        st.Opacity = 0.6;
                        st.Padding = new Thickness(5, 8);
                        st.WidthRequest = 190;
                        st.Children.Add(new Label { Text = AppClient.Code.Common.CheckData.Check_String(jObj["title"]), TextColor = Color.FromHex("#fff"), LineBreakMode = LineBreakMode.TailTruncation });
                        slImgTxt.Children.Add(st);
                    }
                    else
                    {
                        var s = new StackLayout();
                        s.BackgroundColor = Color.FromHex("#fff");
                        // Shifts each row up by 6 units so it sits tight against the block above
                        // it.
                        s.Margin = new Thickness(0, -6, 0, 0);
                        s.Orientation = StackOrientation.Vertical;
                        // A one-unit light grey line serves as a divider along the top of each
                        // row.
                        s.Children.Add(new BoxView { HeightRequest =1, BackgroundColor = Color.FromHex("#eee") });
                        var sp = new StackLayout();
                        sp.Orientation = StackOrientation.Horizontal;
                        sp.Padding = new Thickness(5, 0, 5, 5);
                        sp.Children.Add(new Label { Text = AppClient.Code.Common.CheckData.Check_String(jObj["title"]), TextColor = Color.FromHex("#333"), LineBreakMode = LineBreakMode.TailTruncation ,VerticalTextAlignment=TextAlignment.Center});
                        var img = new Image()
                        {
                            Source = image_path + AppClient.Code.Common.CheckData.Check_String(jObj["appid"]) + "/image/" + AppClient.Code.Common.CheckData.Check_String(jObj["filename"])
                        };
                        img.BackgroundColor = Color.FromHex("#fff");
                        img.HorizontalOptions = LayoutOptions.EndAndExpand;
                        img.WidthRequest = 50;
                        img.HeightRequest = 50;
                        sp.Children.Add(img);
                        s.Children.Add(sp);
                        slImgTxt.Children.Add(s);
                    }
                    index++;
                }
			}
			catch (Exception ex)
			{
				AppClient.Code.Common.LogHelper.Log ("VImgTxtItem-Init:" + ex.ToString ());
			}
		}
	}
}
