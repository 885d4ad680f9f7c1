/*
 * Builds a read-only frame that lists, for one chat session, where the visitor came from, the page
 * they landed on and the page they chatted from. The constructor stores the session and calls
 * Init. Init adds up to three rows to slContent through BuildItem. Each row has a grey caption
 * beside a blue title line and, when a URL is given, a grey decoded-URL line, each shortened by
 * GetSubStr. A referrer from a recognised search engine is titled with the engine's name and
 * search key, and any exception while building is logged rather than thrown.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPageItem : Frame
    {
        /// <summary>
        /// Set once by the constructor before Init reads it; a null session makes Init add no rows.
        /// </summary>
        DummySessionItem Session = null;

        public ChatPageItem(DummySessionItem session)
        {
            // Must run first so that slContent exists when Init appends rows to it.
            InitializeComponent();
            Session = session;
            Init();
        }

        /// <summary>
        /// Returns a horizontal row: a 55-wide column holding the caption txt, then a vertical
        /// stack with the title, which falls back to url when title is null or empty. Only when url
        /// is non-empty is the URL-decoded url added below it. Example: title "" and url "a%20b"
        /// give a blue line "a%20b" and a grey line "a b".
        /// </summary>
        private StackLayout BuildItem(string txt, string title, string url )
        {
            StackLayout Layout = new StackLayout();
            Layout.Orientation = StackOrientation.Horizontal;
            StackLayout modellayout = new StackLayout()
            {
                MinimumWidthRequest = 55,
                WidthRequest = 55
            };
            modellayout.Children.Add(new Label { Text = txt, TextColor = Color.FromHex("#999") });
            Layout.Children.Add(modellayout);
            StackLayout vslayout = new StackLayout();
            vslayout.Children.Add(new Label { Text = GetSubStr(string.IsNullOrEmpty(title) ? url : title), TextColor = Color.FromHex("#009bdb") });
            if (!string.IsNullOrEmpty(url))
            {
                vslayout.Children.Add(new Label { Text = GetSubStr(HttpUtility.UrlDecode(url)), TextColor = Color.FromHex("#999") });
            }
            Layout.Children.Add(vslayout);
            return Layout;
        }

        /// <summary>
        /// Strings shorter than 60 characters pass through unchanged. Longer ones keep their first
        /// 60 characters plus "...", so both a 60- and a 100-character string become 63 characters.
        /// </summary>
        private string GetSubStr(string str)
        {
            if (str.Length < 60)
            {
                return str;
            }else
                return str.Substring(0, 60) + "...";
        }

        private void Init()
        {
            try
            {
                if (Session == null)
                    return;
                // Starts as the raw referrer and is replaced only when its domain matches one of
                // the engines checked below.
                string refer = string.Empty;

                if (!string.IsNullOrEmpty(Session.pagerefer))
                {
                    refer = Session.pagerefer;
                    // The engine is detected from the referrer's domain alone, while the search
                    // key is read from the full referrer.
                    SearchEngine engine = CheckData.CheckSearchEngine(CheckData.GetDomain(Session.pagerefer));
                    if (engine == SearchEngine.baidu)
                    {

                        // For each recognised engine the title becomes the engine's name, followed
                        // by " - " and the key only when GetSearchKey returns a non-empty key.
                        refer = CheckData.GetSearchKey(Session.pagerefer);
                        refer = "百度" + (string.IsNullOrEmpty(refer) ? "" : " - " + refer);
                    }
                    else if (engine == SearchEngine.google)
                    {
                        refer = CheckData.GetSearchKey(Session.pagerefer);
                        refer = "谷歌" + (string.IsNullOrEmpty(refer) ? "" : " - " + refer);
                    }
                    else if (engine == SearchEngine.bing)
                    {
                        refer = CheckData.GetSearchKey(Session.pagerefer);
                        refer = "必应" + (string.IsNullOrEmpty(refer) ? "" : " - " + refer);
                    }
                    else if (engine == SearchEngine.sogou)
                    {
                        refer = CheckData.GetSearchKey(Session.pagerefer);
                        refer = "搜狗" + (string.IsNullOrEmpty(refer) ? "" : " - " + refer);
                    }
                    else if (engine == SearchEngine.so360)
                    {
                        refer = CheckData.GetSearchKey(Session.pagerefer);
                        refer = "360搜索" + (string.IsNullOrEmpty(refer) ? "" : " - " + refer);
                    }
                    else if (engine == SearchEngine.sm)
                    {
                        refer = CheckData.GetSearchKey(Session.pagerefer);
                        refer = "神马" + (string.IsNullOrEmpty(refer) ? "" : " - " + refer);
                    }
                    // When accessway is 4 the row gets an empty url, so only the title line is
                    // drawn. Otherwise the raw referrer also appears as a decoded second line.
                    if (Session.accessway == 4)
                    {
                        slContent.Children.Add(BuildItem("来源页", refer, ""));
                    }
                    else
                    {
                        slContent.Children.Add(BuildItem("来源页", refer, Session.pagerefer));
                    }
                }

                // As with the referrer, accessway 4 uses the URL itself as the title because no
                // separate URL line is drawn. Otherwise pagetitle is shown, falling back to
                // pageurl when empty.
                if (!string.IsNullOrEmpty(Session.pageurl))
                {
                    if (Session.accessway == 4)
                    {
                        slContent.Children.Add(BuildItem("落地页", Session.pageurl, ""));
                    }
                    else
                    {
                        slContent.Children.Add(BuildItem("落地页", Session.pagetitle, Session.pageurl));
                    }
                }
                // Follows the same pattern as the landing row, using chatpagetitle and chatpage.
                if (!string.IsNullOrEmpty(Session.chatpage))
                {
                    if (Session.accessway == 4)
                    {
                        slContent.Children.Add(BuildItem("对话页", Session.chatpage, ""));
                    }
                    else
                    {
                        slContent.Children.Add(BuildItem("对话页", Session.chatpagetitle, Session.chatpage));
                    }
                }
            }
            catch(Exception ex)
            {
                // Rows added before the exception stay in slContent.
                LogHelper.Log("ChatPageItem-Init:" + ex.ToString());
            }
        }
    }
}
