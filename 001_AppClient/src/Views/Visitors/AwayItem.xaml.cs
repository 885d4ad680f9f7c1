/*
 * Rebuilds a row of 13×13 icons in a list cell whenever the bound VisitorItem changes. Accessway 0
 * or 1 picks a search engine icon from the domain of PageRefer, while 3, 4 and 6 each add a fixed
 * icon. A "foot.png" icon is added whenever Visittimes is positive. The row is hidden when nothing
 * was added, and any exception is logged instead of being thrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppClient.Code.Common;
using AppClient.Code.Models;
using AppClient.Code;

namespace AppClient.Views.Visitors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AwayItem : ViewCell
    {
        public AwayItem()
        {
            // Creates the XAML-declared elements, including imglist, which OnBindingContextChanged
            // later fills.
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                // The base call comes first so bindings declared in the XAML see the new context
                // before the icons are rebuilt.
                base.OnBindingContextChanged();
                VisitorItem mItem = BindingContext as VisitorItem;
                if (mItem == null)
                    return;
                // Clearing first keeps icons from a previously bound item from piling up when the
                // same cell is rebound.
                this.imglist.Children.Clear();
                if (mItem.Accessway == 0 || mItem.Accessway == 1)
                {
                    // Engines other than the five listed leave icon empty, so no image is added
                    // for them.
                    AppClient.Code.SearchEngine engine = CheckData.CheckSearchEngine(CheckData.GetDomain(mItem.PageRefer));
                    string icon = string.Empty;
                    if (engine == SearchEngine.baidu)
                    {
                        icon = "s_baidu.png";
                    }
                    else if (engine == SearchEngine.google)
                    {
                        icon = "s_google.png";
                    }
                    else if (engine == SearchEngine.bing)
                    {
                        icon = "s_bing.png";
                    }
                    else if (engine == SearchEngine.sogou)
                    {
                        icon = "s_sogou.png";
                    }
                    else if (engine == SearchEngine.so360)
                    {
                        icon = "s_so.png";
                    }
                    if (!string.IsNullOrEmpty(icon))
                    {
                        this.imglist.Children.Add(new Image
                        {
                            Source = icon,
                            HeightRequest = 13,
                            WidthRequest = 13
                        });
                    }
                }
                else if (mItem.Accessway == 3)
                {
                    this.imglist.Children.Add(new Image
                    {
                        Source = "s_wechat.png",
                        HeightRequest = 13,
                        WidthRequest = 13
                    });
                }
                else if (mItem.Accessway == 4)
                {
                    this.imglist.Children.Add(new Image
                    {
                        Source = "s_applet.png",
                        HeightRequest = 13,
                        WidthRequest = 13
                    });
                }
                else if (mItem.Accessway == 6)
                {
                    this.imglist.Children.Add(new Image
                    {
                        Source = "s_wxlmg.png",
                        HeightRequest = 13,
                        WidthRequest = 13
                    });
                }
                // This check is separate from Accessway, so a row can hold two icons; for example,
                // Accessway 3 with Visittimes 2 shows the wechat icon and then the foot icon.
                if (mItem.Visittimes > 0)
                {
                    this.imglist.Children.Add(new Image
                    {
                        Source = "foot.png",
                        HeightRequest = 13,
                        WidthRequest = 13
                    });
                }
                // The row collapses when no icon was added, such as Accessway 2 with Visittimes 0.
                this.imglist.IsVisible = this.imglist.Children.Count > 0;
            }
            catch (Exception ex) 
            {
                // The exception is swallowed after logging, so a failure can leave the row partly
                // built.
                LogHelper.Log("AwayItem-OnBindingContextChanged:" + ex.ToString());
            }
        }
    }
}
