/*
 * Fills the small icon row of a chat list cell from its bound VisitorItem, rebuilding it whenever
 * the binding context changes. The Accessway value picks at most one source icon, with the values
 * 0 and 1 resolving a search provider from the referring page's domain. A second icon is added
 * when Visittimes is positive, and the row is hidden when it ends up empty.
 */
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Chats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColleagueChatItem : ViewCell
    {
        public ColleagueChatItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every new binding, so the icon row must be rebuilt from scratch each time.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                var item = BindingContext as VisitorItem;
                // A null or non-VisitorItem context returns before the clear, leaving the row as
                // it was.
                if (item == null) return;
                // Without this clear, the Add calls below would pile icons from earlier bindings
                // on top of the new ones.
                imglist.Children.Clear();
                if (item.Accessway == 0 || item.Accessway == 1)
                {
                    // A provider outside the five matched below leaves icon empty, so no source
                    // image is added.
                    var provider = AppClient.Code.Common.CheckData.CheckSearchEngine(AppClient.Code.Common.CheckData.GetDomain(item.PageRefer));
                    string icon = string.Empty;
                    if (provider == AppClient.Code.SearchEngine.baidu)
                    {
                        icon = "s_baidu.png";
                    }
                    else if (provider == AppClient.Code.SearchEngine.google)
                    {
                        icon = "s_google.png";
                    }
                    else if (provider == AppClient.Code.SearchEngine.bing)
                    {
                        icon = "s_bing.png";
                    }
                    else if (provider == AppClient.Code.SearchEngine.sogou)
                    {
                        icon = "s_sogou.png";
                    }
                    else if (provider == AppClient.Code.SearchEngine.so360)
                    {
                        icon = "s_so.png";
                    }
                    if (!string.IsNullOrEmpty(icon))
                    {
                        imglist.Children.Add(new Image() { Source = icon, HeightRequest = 13, WidthRequest = 13 });
                    }
                }
                else if (item.Accessway == 3)
                {
                    imglist.Children.Add(new Image() { Source = "s_wechat.png", HeightRequest = 13, WidthRequest = 13 });
                }
                else if (item.Accessway == 4)
                {
                    imglist.Children.Add(new Image() { Source = "s_applet.png", HeightRequest = 13, WidthRequest = 13 });
                }
                else if (item.Accessway == 6)
                {
                    imglist.Children.Add(new Image() { Source = "s_wxlmg.png", HeightRequest = 13, WidthRequest = 13 });
                }

                // This image is appended after any source icon, so the row holds at most two
                // images.
                if (item.Visittimes > 0)
                {
                    imglist.Children.Add(new Image() { Source = "foot.png", HeightRequest = 13, WidthRequest = 13 });
                }

                // For example, an Accessway of 2 with a Visittimes of 0 adds nothing, so the count
                // is 0 and the row is hidden.
                imglist.IsVisible = imglist.Children.Count > 0;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the row can be left partly filled.
                LogHelper.Log("ColleagueChatItem-OnBindingContextChanged:" + ex.ToString());
            }
        }
    }
}
