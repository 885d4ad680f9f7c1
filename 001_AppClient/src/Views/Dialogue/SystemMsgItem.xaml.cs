/*
 * Shows a system event in the dialogue as one gray label of the form "HH:mm text". Init
 * URL-decodes the content and chooses the wording by message.msgtype. Types 36 and 38 read
 * "qrcode" and "nickname" from a JSON object, and type 37 wraps the raw text. Type 39 reads "menu"
 * and "nickname", and the evaluation type maps a numeric rating and appends message.other. Every
 * other type shows the decoded content unchanged. If an exception occurs, it is logged and no
 * label is added.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using System;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemMsgItem : StackLayout
    {
        MessageItem message;
        /// <summary>
        /// Nothing is added to slContent when this constructor is used.
        /// </summary>
        public SystemMsgItem()
        {
            InitializeComponent();
        }
        public SystemMsgItem(MessageItem msg)
        {
            InitializeComponent();
            message = msg;
            Init();
        }

        private void Init()
        {
            try
            {
                if (message == null)
                    return;
                string cont = HttpUtility.UrlDecode(message.content);
                JObject jObj = null;
                if(message.msgtype==36 || message.msgtype == 38)
                {
                    // The "{" check stops plain text from reaching the deserializer. When no
                    // object is parsed, cont stays as the decoded text and is shown as it is.
                    jObj = cont.TrimStart().StartsWith("{") ? JsonConvert.DeserializeObject(cont) as JObject : null;
                    if (jObj != null)
                    {
                        string qrcode = CheckData.Check_String(jObj["qrcode"]);
                        string nickname= CheckData.Check_String(jObj["nickname"]);
                        // If there is a qrcode, the text names both the code and the account.
                        // Otherwise only the nickname appears. An empty nickname still gives empty
                        // brackets "[]".
                        if (!string.IsNullOrEmpty(qrcode))
                        {
                            if(message.msgtype == 36)
                            {
                                cont = "客人扫描二维码[" + qrcode + "] 关注公众号[" + nickname + "]";
                            }else
                            {
                                cont = "客人扫描二维码[" + qrcode + "] 进入公众号[" + nickname + "]";
                            }
                        }
                        else
                        {
                            // Types 36 and 38 take the same path and differ only in the text
                            // template chosen here.
                            if (message.msgtype == 36)
                            {
                                cont = "客人关注公众号[" + nickname + "]";
                            }
                            else
                            {
                                cont = "客人进入公众号[" + nickname + "]";
                            }
                        }
                    }
                }else if(message.msgtype == 37)
                {
                    cont = "客人取消关注公众号[" + cont + "]";
                }else if(message.msgtype == 39)
                {
                    jObj = cont.TrimStart().StartsWith("{") ? JsonConvert.DeserializeObject(cont) as JObject : null;
                    if (jObj != null)
                    {
                        string menu = CheckData.Check_String(jObj["menu"]);
                        string nickname = CheckData.Check_String(jObj["nickname"]);
                        // If "menu" is empty, cont stays as the decoded JSON text and that raw
                        // text is displayed.
                        if (!string.IsNullOrEmpty(menu))
                        {
                            cont = "客人点击公众号[" + nickname + "]菜单[" + menu + "]";
                        }
                    }
                }
                else if (message.msgtype == (int)EnumMsgType.operatorevaluatechat)
                {
                    // The rating comes from the raw message.content, not from the URL-decoded
                    // cont.
                    int itype = CheckData.Check_Int(message.content);
                    string otherid = CheckData.Check_String(message.other);
                    string prefix = "客人给出了评价 ";
                    string txt;
                    // The values 1, 2 and 3 each get their own label. Any other value, such as 0
                    // or 5, gets the same label as 3. For example, content "2" with other "abc"
                    // gives the prefix, the label for 2, a space and "abc".
                    switch (itype)
                    {
                        case 1:
                            txt = "好评";
                            break;
                        case 2:
                            txt = "中评";
                            break;
                        case 3:
                            txt = "差评";
                            break;
                        default:
                            txt = "差评";
                            break;
                    }
                    cont = prefix + txt+" "+ otherid;
                }
                else if (message.msgtype == 6)
                {
                }
                

                // The time and the text are joined into one label, in gray (#999). An exception
                // before this line means the item stays empty.
                slContent.Children.Add(new Label { Text = message.createtime.ToString("HH:mm")+" "+cont, TextColor= Color.FromHex("#999") });
            }
            catch (Exception ex)
            {
                LogHelper.Log("SystemMsgItem-Init:" + ex.ToString());
            }
        }
    }
}
