/*
 * Shows a small row of 13×13 icons for each visitor list cell, chosen from the bound visitor
 * item's access way, referrer and visit count. All the work happens when the binding context
 * changes: the row is cleared, refilled and then shown or hidden. Errors are logged rather than
 * thrown.
 */
using System;
using AppClient.Code.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Visitors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitItem : ViewCell
    {
        public VisitItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on each rebinding, so the icon row always reflects the current item only; a binding
        /// context that isn't a VisitorItem leaves the row untouched.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                var item = BindingContext as Code.Models.VisitorItem;

                if (item == null)
                    return;

                // A cell can be rebound to another item, and without clearing, icons from earlier
                // items would pile up.
                imglist.Children.Clear();

                if (item.Accessway == 0 || item.Accessway == 1)
                {
                    // Only access ways 0 and 1 take an icon derived from the search engine
                    // detected from the referrer's domain.
                    var type = CheckData.CheckSearchEngine(CheckData.GetDomain(item.PageRefer));

                    string pic = string.Empty;

                    if (type == Code.SearchEngine.baidu)
                    {
                        pic = "s_baidu.png";
                    }
                    else if (type == Code.SearchEngine.google)
                    {
                        pic = "s_google.png";
                    }
                    else if (type == Code.SearchEngine.bing)
                    {
                        pic = "s_bing.png";
                    }
                    else if (type == Code.SearchEngine.sogou)
                    {
                        pic = "s_sogou.png";
                    }
                    else if (type == Code.SearchEngine.so360)
                    {
                        pic = "s_so.png";
                    }

                    // An engine type matching none of the branches leaves pic empty, so no icon is
                    // added.
                    if (!string.IsNullOrEmpty(pic))
                    {
                        imglist.Children.Add(new Image { Source = pic, HeightRequest = 13, WidthRequest = 13 });
                    }
                }
                else if (item.Accessway == 3)
                {
                    imglist.Children.Add(new Image { Source = "s_wechat.png", HeightRequest = 13, WidthRequest = 13 });
                }
                else if (item.Accessway == 4)
                {
                    imglist.Children.Add(new Image { Source = "s_applet.png", HeightRequest = 13, WidthRequest = 13 });
                }
                else if(item.Accessway == 6)
                {
                    imglist.Children.Add(new Image { Source = "s_wxlmg.png", HeightRequest = 13, WidthRequest = 13 });
                }

                // Added independently of the access icon, so the row holds at most two images.
                if (item.Visittimes > 0)
                {
                    imglist.Children.Add(new Image { Source = "foot.png", HeightRequest = 13, WidthRequest = 13 });
                }

                // For example, access way 2 with zero visit times adds nothing, so the row is
                // hidden.
                imglist.IsVisible = imglist.Children.Count > 0;
            }
            catch (Exception ec)
            {
                // Swallowed so one bad item doesn't break the list, though icons added before the
                // failure stay in the row.
                LogHelper.Log("VisitItem-OnBindingContextChanged:" + ec.ToString());
            }
        }
    }
}
