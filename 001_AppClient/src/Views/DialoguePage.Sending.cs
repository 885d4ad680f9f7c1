/*
 * Sends operator messages from a chat dialogue page and asks the server to invite the visitor to
 * rate a finished session. Typed text and quick replies are both built into a MessageItem with a
 * client-generated id. Each message is drawn at once through AppendOperatorMsg and then handed to
 * SendMsg. SendMsg caches the item and posts it to oaction.ashx with the action "sendmsg" on a
 * worker thread. It then rewrites the cached item's state from sending to sent or failed. The
 * rating request uses the same endpoint and reply shape, with the action "invitescore".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppClient.Code.Models;
using Newtonsoft.Json.Linq;
using AppClient.Code;
using AppClient.Code.Common;
using Rg.Plugins.Popup.Extensions;


namespace AppClient.Views
{
    public partial class DialoguePage : ContentPage
    {

        //快捷回复发送
        private void FastReplySend(ReplyItem reply)
        {
            try
            {
                // Text is the default type. Image and card replies keep the reply content and
                // change only the type, while a link reply replaces the content with JSON.
                MessageItem msg = new MessageItem();
                msg.contenttype = EnumInstantChatMessageType.TEXT;
                msg.content = reply.content;
                if (reply.contenttype == (int)EnumInstantChatReplyContentType.IMAGE)
                {
                    msg.contenttype = EnumInstantChatMessageType.IMAGE;
                }
                else if (reply.contenttype == (int)EnumInstantChatReplyContentType.LINK)
                {
                    msg.contenttype = EnumInstantChatMessageType.LINK;
                    // The link card is packed as a compact JSON object with Url, Title, Imgurl and
                    // Description keys, for example {"Url":"...","Title":"..."} before URL
                    // encoding.
                    JObject jo = new JObject();
                    jo.Add("Url", reply.contentlink);
                    jo.Add("Title", reply.contenttitle);
                    jo.Add("Imgurl", reply.coverimage);
                    jo.Add("Description", reply.summary);
                    msg.content = Newtonsoft.Json.JsonConvert.SerializeObject(jo, Newtonsoft.Json.Formatting.None);
                }
                else if (reply.contenttype == (int)EnumInstantChatReplyContentType.CONTENT)
                {
                    msg.contenttype = EnumInstantChatMessageType.CARD;
                }
                // Stored URL-encoded, as the server's messages are and as the bubbles read them.
                msg.content = System.Web.HttpUtility.UrlEncode(msg.content);
                // The session and sender fields mark the message as the configured operator's, and
                // state 1 marks it as still sending.
                msg.sessionid = Session.sessionid;
                msg.msgtype = (int)EnumMsgType.operatormsg;//客服
                msg.sender = Config.OperatorID.ToString();
                msg.sendername = Config.OperatorName;
                msg.state = 1;//正在发送
                // The same generated id serves as both client id and message id, so SendMsg can
                // later find the cached item by msgid. The id is also recorded in ClientMsgs.
                msg.clientmsgid = msg.msgid = CheckData.GetClientMsgID();
                this.ClientMsgs.Add(msg.clientmsgid);
                // The bubble is drawn before the network call, while the message is still in state
                // 1.
                AppendOperatorMsg(msg, false);
                SendMsg(msg);
                // Scrolls to the content's full width and height so the new bubble is in view.
                this.svContent.ScrollToAsync(this.messageContent.Width, this.messageContent.Height, false);
            }
            catch (Exception ex)
            {
                // Any exception is only logged, and the user sees no error.
                LogHelper.Log("DialoguePage-FastReplySend:" + ex.ToString());
            }
        }

        /// <summary>
        /// 服务评价
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnScore_Tapped(object sender, EventArgs e)
        {
            this.HideFace();
            // Rating can only be requested for a session whose status is IsFinished. A null
            // session or any other status ends the tap silently.
            if (this.Session == null || this.Session.status != EnumStatus.IsFinished)
            {
                return;
            }
            // The HTTP call runs on a thread-pool thread, so the tap handler returns at once.
            Task.Run(() =>
            {
                try
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("sessionid", this.Session.sessionid.ToString());
                    string op = "oaction.ashx";
                    string url = Config.ServerURL + "API/Client/" + op + "?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(url, "invitescore", dic);
                    bool success = false;
                    JObject jo = null;
                    string error = string.Empty;
                    // "connect err" from the request helper means no reply arrived, so success
                    // stays false and no JSON is parsed.
                    if (string.Compare("connect err", result) != 0)
                    {
                        jo = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as JObject;
                        bool isError = CheckData.Check_Bool(jo["IsError"]);
                        if (!isError)
                        {
                            success = true;
                        }
                        else
                        {
                            error = CheckData.Check_String(jo["Msg"]);
                            // A server message other than "server error" is passed to ResetSession
                            // together with the session id. The generic "server error" leaves the
                            // cached session untouched.
                            if (string.Compare("server error", error) != 0)
                            {
                                AppClient.Code.SessionCacheManager.ResetSession(this.Session.sessionid, error);
                            }
                            
                        }
                    }
                    // The toast is shown on the main thread, and only on failure. A successful
                    // request shows nothing here.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!success)
                        {
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                    
                    });
                }
                catch (Exception ex)
                {
                    // Exceptions on the worker, such as a reply that is not a JSON object, are
                    // logged, and no toast is shown.
                    LogHelper.Log("DialoguePage-BtnScore_Tapped:" + ex.ToString());
                }
            });
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSend_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Closes the face panel first, even when there is nothing to send.
                this.HideFace();
                if (string.IsNullOrEmpty(this.entMessage.Text))
                {
                    return;
                }
                string content = this.entMessage.Text.Trim();
                this.entMessage.Text = "";
                // Face markup in the text is converted by FaceToURL before encoding, so the server
                // receives the converted form.
                content = Consts.FaceToURL(content);

                MessageItem msg = new MessageItem();
                // The text is encoded here, as in FastReplySend, because SendMsg passes the
                // content on unchanged.
                msg.content = System.Web.HttpUtility.UrlEncode(content);
                msg.sessionid = Session.sessionid;
                msg.msgtype = (int)EnumMsgType.operatormsg;//客服
                msg.contenttype = EnumInstantChatMessageType.TEXT;
                msg.sender = Config.OperatorID.ToString();
                msg.sendername = Config.OperatorName;
                msg.state = 1;//正在发送
                msg.clientmsgid = msg.msgid = CheckData.GetClientMsgID();
                this.ClientMsgs.Add(msg.clientmsgid);
                AppendOperatorMsg(msg, false);
                SendMsg(msg);
                this.svContent.ScrollToAsync(this.messageContent.Width, this.messageContent.Height, false);
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-BtnSend_Tapped:" + ex.ToString());
            }
        }

        /// <summary>
        /// 发送访客端消息
        /// </summary>
        /// <param name="msg"></param>
        private void SendMsg(MessageItem msg)
        {
            // The whole send runs off the UI thread, and the caller returns as soon as the task is
            // queued.
            Task.Run(() =>
            {
                try
                {
                    //增加一下ticks
                    msg.ticks = SessionCacheManager.GetMessageMaxTicks(Session.sessionid);

                    // The message is cached before the request so that its state can be updated
                    // afterwards by msgid.
                    SessionCacheManager.AddCacheModel<MessageItem>(msg);
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("clientmsgid", msg.clientmsgid);
                    // Content is URL-encoded (by the callers, as the bubbles read it) because a link
                    // card's JSON and face URLs contain characters that are reserved in query data.
                    dic.Add("content", msg.content);
                    dic.Add("contenttype", msg.contenttype.ToString());
                    dic.Add("sessionid", msg.sessionid.ToString());
                    string op = "oaction.ashx";
                    string url = Config.ServerURL + "API/Client/" + op + "?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                    // The result is either "connect err" or a JSON reply carrying IsError and Msg,
                    // which are read below.
                    string result = RequestCommon.HttpGetData(url, "sendmsg", dic);
                    bool success = false;
                    JObject jo = null;
                    string error = string.Empty;
                    if (string.Compare("connect err", result) != 0)
                    {
                        jo = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as JObject;
                        bool isError = CheckData.Check_Bool(jo["IsError"]);
                        if (!isError)
                        {
                            success = true;
                        }
                        else
                        {
                            error = CheckData.Check_String(jo["Msg"]);
                        }
                    }
                    // The new state is written on the main thread: 3 when the server accepted the
                    // message, and 2 for a refused message or no connection. An exception before
                    // this point is only logged and leaves the cached state at 1.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dictionary<string, object> stateDic = new Dictionary<string, object>();
                        if (success)
                        {
                            stateDic.Add("state", 3);
                        }
                        else
                        {
                            stateDic.Add("state", 2);
                        }
                        SessionCacheManager.UpdateCacheModel<MessageItem>(stateDic, msg.msgid);
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Log("DialoguePage-SendMsg:" + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Opens DialogueMenuPage as an animated popup for the current session.
        /// </summary>
        private async void OnPopMenu(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new DialogueMenuPage(Session), true);
        }
    }
}
