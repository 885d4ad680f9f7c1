/*
 * Location-message layout whose only work happens in the MessageItem constructor. The URL-encoded
 * JSON content is decoded and parsed, and then its Label text and Location_X/Location_Y
 * coordinates drive the caption and the map image.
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
	public partial class VLocationMsgItem : StackLayout
	{
        MessageItem message;
        /// <summary>
        /// The parameterless constructor never calls Init, so the label and image keep their XAML
        /// values.
        /// </summary>
        public VLocationMsgItem ()
		{
			InitializeComponent ();
		}

        public VLocationMsgItem(MessageItem msg)
        {
            InitializeComponent();
            this.message = msg;
            Init();
        }

        private void Init()
        {
            try
            {
                if (this.message == null) return;
                string content = HttpUtility.UrlDecode(this.message.content);
                JObject jobj = JsonConvert.DeserializeObject(content) as JObject;
                // This check catches JSON that is not an object, for example "[1,2]", and hides
                // the item rather than leaving it half filled.
                if (jobj == null)
                {
                    this.IsVisible = false;
                    return;
                }
                this.locationLabel.Text = CheckData.Check_String(jobj["Label"]);
                string lanX = CheckData.Check_String(jobj["Location_X"]);
                string lanY = CheckData.Check_String(jobj["Location_Y"]);
                this.locationImage.Source = CheckData.GetStaticMap(lanX, lanY);
            }
            catch (Exception ex)
            {
                // Parse failures end here, leaving the item visible without any content.
                LogHelper.Log("VLocationMsgItem-Init:" + ex.ToString());
            }
        }
    }
}
