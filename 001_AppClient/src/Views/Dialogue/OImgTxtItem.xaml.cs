/*
 * Renders a message whose content is a URL-encoded JSON array of articles as a stacked
 * image-and-text card. The two-argument constructor stores the message and the auto flag, then
 * calls Init, which sets the header label, decodes and parses the content, and appends views to
 * slImgTxt. The first array element becomes a 200x200 cover image with its title overlaid on it.
 * Each later element becomes a row with a divider, a title and a 50x50 thumbnail. Empty or
 * non-array content hides the item, and an exception is logged rather than thrown.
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
     public partial class OImgTxtItem : StackLayout
    {
        /// <summary>
        /// Set only by the two-argument constructor; Init returns early when it is null, so the
        /// parameterless constructor builds no content views.
        /// </summary>
        MessageItem message;
        /// <summary>
        /// When true, the header shows a fixed label in place of the sender name.
        /// </summary>
        bool autoreply = false;
        public OImgTxtItem()
        {
            InitializeComponent();
        }

        public OImgTxtItem(MessageItem msg,bool auto=false)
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

                 // The header is the sender name (or the fixed label), a space, and the creation
                 // time as 24-hour hours and minutes, e.g. "14:05".
                 labName.Text = (autoreply ? "系统" : message.sendername) + " " + message.createtime.ToString("HH:mm");

                // The content is URL-decoded before parsing, so the JSON is expected
                // percent-encoded in the message.
                var content = HttpUtility.UrlDecode(message.content);

                if (string.IsNullOrEmpty(content))
                {
                    this.IsVisible = false;
                    return;
                }

                // Deserializing without a target type gives a JToken, so a single JSON object or
                // plain value fails the JArray check below and hides the item.
                var jarr = JsonConvert.DeserializeObject(content);

                if (jarr as JArray == null || (jarr as JArray).Count == 0)
                {
                    this.IsVisible = false;
                    return;
                }

                // Counts elements so that only index 0 gets the large cover layout.
                var i = 0;
                var fileURL = "http://" + Config.MPHost + "/account/" + Config.AccountID + "/";
                foreach (var jt in jarr as JArray)
                {
                    // The cast throws for an element that is not a JSON object; the catch then
                    // logs it, and views already added stay on screen.
                    var jObj = (JObject)jt;

                    if (i == 0) {
                        slImgTxt.Children.Add(new Image()
                        {
                            Source = fileURL + CheckData.Check_String(jObj["appid"]) + "/image/" + CheckData.Check_String(jObj["filename"]),
                            BackgroundColor = Color.FromHex("#fff"),
                            WidthRequest = 200,
                            HeightRequest = 200
                        });


                        // The top margin of -41 pulls this 60%-opaque black strip up over the
                        // bottom of the cover image, so the title reads as a caption on the
                        // picture.
                        var slLabel = new StackLayout()
                        {
                            BackgroundColor = Color.FromHex("#000"),
                            Margin = new Thickness(0, -41, 0, 0),
                            Opacity = 0.6,
                            Padding = new Thickness(5, 8),
                            WidthRequest = 190,
                        };

                        slLabel.Children.Add(new Label()
                        {
                            Text = CheckData.Check_String(jObj["title"]),
                            TextColor = Color.FromHex("#fff"),
                            LineBreakMode = LineBreakMode.TailTruncation
                        });

                        slImgTxt.Children.Add(slLabel);

                    }
                    else
                    {
                        // The top margin of -6 pulls each following row up against the view above
                        // it.
                        var itemView = new StackLayout()
                        {
                            BackgroundColor = Color.FromHex("#fff"),
                            Margin = new Thickness(0, -6, 0, 0),
                            Orientation = StackOrientation.Vertical
                        };

                        // A 1-unit-high light grey box serves as a divider line at the top of each
                        // row.
                        itemView.Children.Add(new BoxView()
                        {
                            HeightRequest = 1,
                            BackgroundColor = Color.FromHex("#eee")
                        });

                        var slLine = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(5, 0, 5, 5)
                        };

                        slLine.Children.Add(new Label()
                        {
                            Text = CheckData.Check_String(jObj["title"]),
                            TextColor = Color.FromHex("#333"),
                            LineBreakMode = LineBreakMode.TailTruncation,
                            VerticalTextAlignment= TextAlignment.Center
                        });
                        // This thumbnail is added to slLine, so it sits beside the title in its row.
                        slLine.Children.Add(new Image()
                        {
                            Source = fileURL + CheckData.Check_String(jObj["appid"]) + "/image/" + CheckData.Check_String(jObj["filename"]),
                            BackgroundColor = Color.FromHex("#fff"),
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            WidthRequest = 50,
                            HeightRequest = 50
                        });

                        itemView.Children.Add(slLine); 

                        slImgTxt.Children.Add(itemView); 
                    }

                    // Incremented after every element, so every element after the first takes the
                    // row layout.
                    i++; 
                }

            }
            catch (Exception cc)
            {
                // Any failure in parsing or building views ends up here, so a bad message leaves a
                // partial or empty item instead of crashing the page.
                LogHelper.Log("OImgTxtItem-Init:" + cc.ToString());
            }
        }
          
        void OnComponentTapped(object sender, EventArgs e) {
        }
    }
}
