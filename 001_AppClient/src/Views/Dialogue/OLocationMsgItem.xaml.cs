/*
 * Shows a chat message that carries a location. The MessageItem constructor stores the message and
 * runs Init, which URL-decodes its content, parses it as JSON, and fills the label and static map
 * image from the Label, Location_X and Location_Y fields.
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
	public partial class OLocationMsgItem : StackLayout
	{
        MessageItem message;
        public OLocationMsgItem ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Init must run after InitializeComponent, because it writes to locationLabel and
        /// locationImage.
        /// </summary>
        public OLocationMsgItem(MessageItem msg)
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
                // If the content parses to an array or a plain value instead of an object, the
                // whole item is hidden.
                if (jobj == null)
                {
                    this.IsVisible = false;
                    return;
                }
                this.locationLabel.Text = CheckData.Check_String(jobj["Label"]);
                string lanX = CheckData.Check_String(jobj["Location_X"]);
                string lanY = CheckData.Check_String(jobj["Location_Y"]);
                this.locationImage.Source = CheckData.GetStaticMap(lanX,lanY);
            }
            catch (Exception ex)
            {
                // Invalid JSON is only logged, so the item stays visible without a label or map.
                LogHelper.Log("OLocationMsgItem-Init:" +ex.ToString());
            }
        }
    }
}
