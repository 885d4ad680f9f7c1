/*
 * Shows one chat session as a scrolling stack of message bubbles, with a bar at the bottom for
 * typing, emoji, photos, camera shots and quick replies. The session-taking constructor fills the
 * stack from the view model's stored items. It then subscribes to SynchData's chat-update message,
 * and each callback appends new bubbles and may replace the session. A message's msgtype picks
 * visitor, operator or system handling, and its contenttype picks the bubble class. Voice bubbles
 * of both sides share one lazily created audio player, and LastVoice marks the bubble that owns
 * it. Images go up through SendImage on a worker thread, and large files are resized first.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using AppClient.ViewModels;
using AppClient.Views.Dialogue;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarians.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialoguePage : ContentPage
    {
        /// <summary>
        /// The session on screen. It starts as the constructor argument and is swapped for the
        /// session carried by a chat update. SetControlState and SetChatPage read it without a null
        /// check, so a null session ends in their catch blocks.
        /// </summary>
        private DummySessionItem Session = null;
        /// <summary>
        /// Built once per page and added to or removed from ToolbarItems by SetControlState, so the
        /// same instance is used for both the membership test and the removal.
        /// </summary>
        private ToolbarItem ToolBarMenu = null;

        /// <summary>
        /// Used when the page is created with no session: no BindingContext is set, so ViewModel is
        /// null and no messages, toolbar item or subscriptions are set up.
        /// </summary>
        public DialoguePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The voice bubble that last asked to play, either an OVoiceMsgItem or a VVoiceMsgItem.
        /// Play, stop and playback-end all reset this bubble, and a finished download plays only if
        /// its bubble is still this one.
        /// </summary>
        StackLayout LastVoice = null;
        /// <summary>
        /// Client message ids checked by ShowMessages: a message whose clientmsgid is in this list
        /// is not drawn again.
        /// </summary>
        List<string> ClientMsgs = new List<string>();
        /// <summary>
        /// Created on the first clip that actually plays and reused for every later clip, so
        /// PlaybackEnded is hooked exactly once.
        /// </summary>
        private ISimpleAudioPlayer AudioPlayer;

        /// <summary>
        /// Null whenever BindingContext is not a DialogueViewModel, as after the parameterless
        /// constructor.
        /// </summary>
        private DialogueViewModel ViewModel => BindingContext as DialogueViewModel;

        public DialoguePage(DummySessionItem session)
        {
            this.InitializeComponent();

            Session = session;

            // The stack is emptied before anything is bound so the page starts with no bubbles
            // from the XAML.
            messageContent.Children.Clear();

            //初始化会话数据
            BindingContext = new DialogueViewModel()
            {
                VisitorName = this.Session != null ? this.Session.GetVisitorName() : string.Empty,
                Sessionid = this.Session != null ? this.Session.sessionid : 0,
            };

            // The "more" toolbar item is only created here. Whether it shows is decided later by
            // SetControlState from the session status.
            ToolBarMenu = new ToolbarItem();
            ToolBarMenu.Icon = "Icons_more.png";
            ToolBarMenu.Text = "更多";
            ToolBarMenu.Clicked += OnPopMenu;

            // Focusing the entry closes the emoji panel, and text changes swap the send icon
            // between its empty and filled look.
            this.entMessage.Focused += EntMessage_Focused;
            this.entMessage.TextChanged += EntMessage_TextChanged;

            // This is a static event: OnDisappearing lets go of it, so a closed page is not kept
            // by KeyboardHelper, and OnAppearing takes it again.
            KeyboardHelper.KeyboardChanged += KeyboardHelper_KeyboardChanged;

            //还原推送通知消息回话
            AppGlobal.CurrentSelectedMsgTicks = 0;
            AppGlobal.CurrentSelectedTrackTicks = 0;

            // Marks this session as the one on screen: SynchData sends its new messages and tracks
            // as "chatupdate" and reports typing for it. The two tick counters above are reset at
            // the same time.
            AppGlobal.CurrentSelected = this.Session != null ? this.Session.sessionid.ToString() : string.Empty;

            // The model was just assigned, so in practice this stops construction only when the
            // model reports busy; then no controls are set, no history is drawn and no chat
            // updates are subscribed.
            if (ViewModel == null || ViewModel.IsBusy)
                return;

            // Sets the toolbar and the input or end bar before any messages are drawn, from the
            // status of the session passed in.
            SetControlState();

            // Fills ViewModel.MessageItems, which ShowMessages draws a few lines below.
            ViewModel.LoadItems();

            // Clearing just before SetChatPage keeps the chat page item, when there is one, as the
            // first child above the history bubbles.
            messageContent.Children.Clear();
            SetChatPage();
            ShowMessages(ViewModel.MessageItems);

            // Unsubscribing first means this page instance is never registered twice for the same
            // message, so each update is drawn once.
            MessagingCenter.Unsubscribe<SynchData, Tuple<DummySessionItem, List<MessageItem>, List<TrackItem>>>(this, Consts.Message_Chat_Update);
            MessagingCenter.Subscribe<SynchData, Tuple<DummySessionItem, List<MessageItem>, List<TrackItem>>>(this, Consts.Message_Chat_Update, MsgCallBack);
        }

        /// <summary>
        /// Adds one ChatPageItem at the top of the chat when the session came in through access way
        /// 0, 1 or 4 and there is page information to show. Example: access way 4 with empty
        /// pagerefer and pageurl but a non-empty chatpage still adds the item, because either half
        /// of the condition is enough. Access way 2 never adds it.
        /// </summary>
        private void SetChatPage()
        {
            try
            {
                if (Session.accessway == 0 || Session.accessway == 1 || Session.accessway == 4)
                {
                    if (!(string.IsNullOrEmpty(Session.pagerefer) && string.IsNullOrEmpty(Session.pageurl)) || !string.IsNullOrEmpty(Session.chatpage))
                        messageContent.Children.Add(new ChatPageItem(Session));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-SetChatPage:" + ex.ToString());
            }
        }

        /// <summary>
        /// Removing before adding leaves exactly one handler whether or not the constructor's
        /// subscription is still in place, since removing a handler that is absent does nothing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            KeyboardHelper.KeyboardChanged -= KeyboardHelper_KeyboardChanged;
            KeyboardHelper.KeyboardChanged += KeyboardHelper_KeyboardChanged;
        }

        /// <summary>
        /// Leaving the page drops the keyboard handler and stops any clip that is playing, so audio
        /// does not go on after the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            KeyboardHelper.KeyboardChanged -= KeyboardHelper_KeyboardChanged;

            try
            {
                //关闭播放对话
                if (AudioPlayer != null && AudioPlayer.IsPlaying)
                    AudioPlayer.Stop();
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-OnDisappearing:" + ex.ToString());
            }
        }

        /// <summary>
        /// Whitespace-only text counts as empty: "  " gives the greyed btn_send_d.png, "hi" gives
        /// btn_send_n.png. A null Text throws on Trim and only the catch logs it.
        /// </summary>
        private void EntMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                btnSend.Source = string.IsNullOrEmpty(entMessage.Text.Trim()) ? "btn_send_d.png" : "btn_send_n.png";
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-EntMessage_TextChanged:" + ex.ToString());
            }
        }

        /// <summary>
        /// Moves the whole input bar up by a translation on Y rather than resizing it, and animates
        /// over the keyboard's own duration with CubicInOut easing.
        /// </summary>
        private void KeyboardHelper_KeyboardChanged(object sender, KeyboardHelperEventArgs e)
        {
            try
            {
                double height = e.Visible ? -e.Height : -1;
                // Android shifts only a fixed 50 units. Other platforms shift by the full keyboard
                // height, so a 300-high keyboard on iOS moves the bar to Y -300. A hidden keyboard
                // puts it back to Y -1.
                if (e.Visible)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        height = -50;
                    }
                    else
                    {
                        height = -e.Height;
                    }
                }
                else
                    height = -1;

                // TranslateTo takes its length in milliseconds, so e.Duration is converted to that
                // unsigned count.
                inputStack.TranslateTo(inputStack.TranslationX, height, Convert.ToUInt32(e.Duration), Easing.CubicInOut);
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-KeyboardHelper_KeyboardChanged:" + ex.ToString());
            }
        }

        /// <summary>
        /// The emoji panel and the soft keyboard are kept apart: focusing the entry hides the panel
        /// and resets the emoji button to its normal icon.
        /// </summary>
        private void EntMessage_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (slFace.IsVisible)
                {
                    slFace.IsVisible = false;
                    btnFace.Source = "btn_expression_n.png";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-EntMessage_Focused:" + ex.ToString());
            }
        }

        /// <summary>
        /// Status 1 and IsFinished both hide the "more" menu, but only IsFinished swaps the input
        /// bar for the end bar. Example: status 1 shows no menu yet still lets the user type.
        /// </summary>
        private void SetControlState()
        {
            try
            {
                if (Session.status == EnumStatus.IsFinished || Session.status == 1)
                {
                    // IndexOf guards keep the toolbar from gaining a second copy of the item or
                    // removing one that is absent when this runs again after a chat update.
                    if (base.ToolbarItems.IndexOf(ToolBarMenu) > -1)
                        base.ToolbarItems.Remove(ToolBarMenu);
                }
                else
                {
                    if (base.ToolbarItems.IndexOf(ToolBarMenu) == -1)
                        base.ToolbarItems.Add(ToolBarMenu);
                }

                inputStack.IsVisible = Session.status != EnumStatus.IsFinished;
                slEnd.IsVisible = Session.status == EnumStatus.IsFinished;
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialogueMenuPage-SetToolBarMenuState:" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on whatever thread SynchData sends from, so all view work is posted to the main
        /// thread. The tuple holds an updated session, new messages and new tracks.
        /// </summary>
        private void MsgCallBack(SynchData sender, Tuple<DummySessionItem, List<MessageItem>, List<TrackItem>> data)
        {
            try
            {
                // An update with no session, no messages and no tracks is dropped before any
                // thread switch.
                if (data.Item1 == null && (data.Item2 == null || data.Item2.Count == 0) && (data.Item3 == null || data.Item3.Count == 0))
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only new messages cause work. The session and controls are refreshed only
                    // inside this branch, so an update carrying just a new session or just tracks
                    // changes nothing on screen.
                    if (data.Item2 != null && data.Item2.Count > 0)
                    {
                        ShowMessages(data.Item2);

                        // Scrolling to the content's width and height places the view at the
                        // bottom right, so the newest bubble is visible.
                        svContent.ScrollToAsync(messageContent.Width, messageContent.Height, true);

                        if (data.Item1 != null)
                        {
                            Session = data.Item1;
                            SetControlState();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-MsgCallBack:" + ex.ToString());
            }
        }

        /// <summary>
        /// Draws messages in list order and then scrolls to the bottom. A null list draws nothing
        /// and does not scroll, while an empty list only scrolls.
        /// </summary>
        private void ShowMessages(List<MessageItem> msgs)
        {
            try
            {
                if (msgs == null)
                {
                    return;
                }

                foreach (MessageItem m in msgs)
                {
                    // Messages with no clientmsgid are always drawn. Only a non-empty id found in
                    // ClientMsgs is skipped.
                    if (!string.IsNullOrEmpty(m.clientmsgid) && ClientMsgs.Contains(m.clientmsgid))
                    {
                        continue;
                    }

                    ShowMessage(m);
                }

                svContent.ScrollToAsync(messageContent.Width, messageContent.Height, true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-ShowMessages:" + ex.ToString());
            }
        }

        /// <summary>
        /// Routes by msgtype: visitor messages to visitor bubbles, operator messages and type 31 to
        /// operator bubbles, types 5, 33, 34, 41 and 42 to operator bubbles with auto set, type 6
        /// to a CollectMsgItem, and types 7 and 9 to nothing. Any other type, known or not, becomes
        /// a system line. Example: msgtype 34 with contenttype 0 ends as an OTextMsgItem built with
        /// auto true.
        /// </summary>
        private void ShowMessage(MessageItem msg)
        {
            try
            {
                if (msg.msgtype == (int)EnumMsgType.visitormsg)   //客户消息 
                {
                    AppendVisitorMsg(msg);
                }
                else if (msg.msgtype == (int)EnumMsgType.operatormsg || msg.msgtype == 31)  //客服消息或者网页导航
                {
                    AppendOperatorMsg(msg);
                }
                else if (msg.msgtype == (int)EnumMsgType.systemmsg)   //系统消息
                {
                    AppendSystemMsg(msg);
                }
                else if (msg.msgtype == 6) //客户发送在线请求
                {
                    messageContent.Children.Add(new CollectMsgItem(msg));
                }
                else if (msg.msgtype == 7 || //访客静止时间过长超时
                            msg.msgtype == 9) //访客等待队列时间过长超时
                {
                }
                else if (msg.msgtype == (int)EnumMsgType.operatorclosechat || //客服主动断开会话
                            msg.msgtype == 18 || //访客断开后30秒内断开客服
                            msg.msgtype == 21 || //访客发送静止
                            msg.msgtype == 22) //访客发恢复静止状态
                {
                    AppendSystemMsg(msg);
                }
                else if (msg.msgtype == 5 ||
                         msg.msgtype == 33 || //营销模板消息
                         msg.msgtype == 34 || //事后满意度调查消息
                         msg.msgtype == 41 || //下单待支付消息
                         msg.msgtype == 42) //已下单已支付消息
                {
                    AppendOperatorMsg(msg, true);
                }
                else
                {
                    AppendSystemMsg(msg);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-ShowMessage:" + ex.ToString());
            }
        }

        /// <summary>
        /// Picks the operator bubble class from contenttype and passes auto on to it. Contenttype
        /// 11 has its own OTempMsgItem here, and any unlisted value falls back to ODefaultMsgItem.
        /// </summary>
        private void AppendOperatorMsg(MessageItem msg, bool auto = false)
        {
            try
            {
                if (msg == null) return;

                //0文本消息、1图片消息、2文件消息、3图文消息、4语音消息、5视频消息、6图文链接消息
                if (msg.contenttype == EnumInstantChatMessageType.TEXT)
                {
                    messageContent.Children.Add(new OTextMsgItem(msg, auto));
                }
                else if (msg.contenttype == EnumInstantChatMessageType.IMAGE)
                {
                    messageContent.Children.Add(new OImgMsgItem(msg,auto));
                }
                else if (msg.contenttype == 2)
                {
                    messageContent.Children.Add(new OFileMsgItem(msg, auto));
                }
                else if (msg.contenttype == 3)
                {
                    messageContent.Children.Add(new OImgTxtItem(msg, auto));
                }
                else if (msg.contenttype == 4)
                {
                    // Voice bubbles report play and stop to this page rather than playing on their
                    // own, so one shared player and LastVoice decide which bubble is active.
                    OVoiceMsgItem o = new OVoiceMsgItem(msg, auto);
                    o.OnPlayVoice += VoiceMsg_OnPlayVoice;
                    o.OnStopPlayVoice += VoiceMsg_OnStopPlayVoice;

                    messageContent.Children.Add(o);
                }
                else if (msg.contenttype == 5)
                {
                    messageContent.Children.Add(new OVideoMsgItem(msg, auto));
                }
                else if (msg.contenttype == EnumInstantChatMessageType.LINK)
                {
                    messageContent.Children.Add(new OImgTxtLinkMsgItem(msg, auto));
                }
                else if (msg.contenttype == EnumInstantChatMessageType.CARD)
                {
                    messageContent.Children.Add(new OCardMsgItem(msg, auto));
                }
                else if (msg.contenttype == 11)
                {
                    messageContent.Children.Add(new OTempMsgItem(msg, auto));
                }
                else
                {
                    messageContent.Children.Add(new ODefaultMsgItem(msg, auto));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-AppendOperatorMsg:" + ex.ToString());
            }
        }

        /// <summary>
        /// Resets the bubble that last started, which may differ from the one tapped, and stops the
        /// shared player. LastVoice keeps pointing at that bubble.
        /// </summary>
        private void VoiceMsg_OnStopPlayVoice(StackLayout layout, string url)
        {
            try
            {
                if (LastVoice != null)
                {
                    if (LastVoice is OVoiceMsgItem)
                    {
                        ((OVoiceMsgItem)LastVoice).SetState(false);
                    }
                    else if (LastVoice is VVoiceMsgItem)
                    {
                        ((VVoiceMsgItem)LastVoice).SetState(false);
                    }
                }

                //关闭播放对话
                if (AudioPlayer != null && AudioPlayer.IsPlaying)
                    AudioPlayer.Stop();
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-VoiceMsg_OnStopPlayVoice:" + ex.ToString());
            }
        }

        /// <summary>
        /// Resets the previous bubble, takes the new one as LastVoice at once, and downloads the
        /// clip off the main thread. Loading and playing happen back on the main thread, because
        /// the player and the bubbles belong to the UI.
        /// </summary>
        private void VoiceMsg_OnPlayVoice(StackLayout layout, string url)
        {
            try
            {
                if (LastVoice != null)
                {
                    if (LastVoice is OVoiceMsgItem)
                    {
                        ((OVoiceMsgItem)LastVoice).SetState(false);
                    }
                    else if (LastVoice is VVoiceMsgItem)
                    {
                        ((VVoiceMsgItem)LastVoice).SetState(false);
                    }
                }

                LastVoice = layout;

                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // On iOS plain http links are rewritten to https before the download.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            url = url.Replace("http://", "https://");
                        }

                        byte[] data = DownLoadFile.DownloadFile(url);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A failed download (null data) plays nothing, but the bubble keeps
                            // its playing state until another clip starts or stops. A clip whose
                            // bubble is no longer the last one tapped does not play either.
                            if (data != null && LastVoice == layout)
                            {
                                if (AudioPlayer == null)
                                {
                                    AudioPlayer = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                                    AudioPlayer.PlaybackEnded += Soundplayer_PlaybackEnded;
                                }

                                // Each play loads a fresh MemoryStream of the whole downloaded
                                // clip into the same player.
                                AudioPlayer.Load(new MemoryStream(data));
                                AudioPlayer.Play();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("DialoguePage-VoiceMsg_OnPlayAudio:" + ex.ToString());
                    }
                });

            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-VoiceMsg_OnPlayAudio:" + ex.ToString());
            }
        }

        /// <summary>
        /// Called by the player when a clip reaches its end. It resets the LastVoice bubble with a
        /// second argument of true, which the stop and switch paths do not pass.
        /// </summary>
        private void Soundplayer_PlaybackEnded(object sender, EventArgs e)
        {
            try
            {
                if (LastVoice != null)
                {
                    if (LastVoice is OVoiceMsgItem)
                    {
                        ((OVoiceMsgItem)LastVoice).SetState(false, true);
                    }
                    else if (LastVoice is VVoiceMsgItem)
                    {
                        ((VVoiceMsgItem)LastVoice).SetState(false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-VoiceMsg_OnPlayAudio:" + ex.ToString());
            }
        }

        /// <summary>
        /// Same contenttype routing as the operator side without the auto flag. There is no visitor
        /// case for contenttype 11, so it falls to VDefaultMsgItem.
        /// </summary>
        private void AppendVisitorMsg(MessageItem msg)
        {
            try
            {
                if (msg == null) return;

                //0文本消息、1图片消息、2文件消息、3图文消息、4语音消息、5视频消息、6图文链接消息
                if (msg.contenttype == EnumInstantChatMessageType.TEXT)
                {
                    messageContent.Children.Add(new VTextMsgItem(msg));
                }
                else if (msg.contenttype == EnumInstantChatMessageType.IMAGE)
                {
                    messageContent.Children.Add(new VImgMsgItem(msg));
                }
                else if (msg.contenttype == 2)
                {
                    messageContent.Children.Add(new VFileMsgItem(msg));
                }
                else if (msg.contenttype == 3)
                {
                    messageContent.Children.Add(new VImgTxtItem(msg));
                }
                else if (msg.contenttype == 4)
                {
                    VVoiceMsgItem o = new VVoiceMsgItem(msg);
                    o.OnPlayVoice += VoiceMsg_OnPlayVoice;
                    o.OnStopPlayVoice += VoiceMsg_OnStopPlayVoice;

                    messageContent.Children.Add(o);
                }
                else if (msg.contenttype == 5)
                {
                    messageContent.Children.Add(new VVideoMsgItem(msg));
                }
                else if (msg.contenttype == EnumInstantChatMessageType.LINK)
                {
                    messageContent.Children.Add(new VImgTxtLinkMsgItem(msg));
                }
                else if (msg.contenttype == EnumInstantChatMessageType.CARD)
                {
                    messageContent.Children.Add(new VCardMsgItem(msg));
                }
                else
                {
                    messageContent.Children.Add(new VDefaultMsgItem(msg));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-AppendVisitorMsg:" + ex.ToString());
            }
        }

        /// <summary>
        /// Every system or status message, including unknown msgtypes, is shown with this one item
        /// class.
        /// </summary>
        private void AppendSystemMsg(MessageItem msg)
        {
            try
            {
                messageContent.Children.Add(new SystemMsgItem(msg));
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-AppendSystemMsg:" + ex.ToString());
            }
        }

        /// <summary>
        /// The emoji grid is built on the first tap only, and later taps just toggle its
        /// visibility. Closing the panel gives focus back to the entry so the keyboard returns.
        /// </summary>
        private void BtnFace_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (slFace.Children.Count == 0)
                {
                    //获取表情信息
                    FaceLayoutItem facelayout = new FaceLayoutItem();
                    slFace.Children.Add(facelayout);
                    facelayout.OnSelectFace += Facelayout_OnSelectFace;
                }

                slFace.IsVisible = slFace.IsVisible ? false : true;
                btnFace.Source = slFace.IsVisible ? "btn_expression_h.png" : "btn_expression_n.png";

                if (!slFace.IsVisible)
                {
                    entMessage.Focus();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-BtnFace_Tapped:" + ex.ToString());
            }
        }

        /// <summary>
        /// Every digit in the picked source is kept and joined, and the result is looked up as a
        /// face index. Example: "face_12.png" becomes "12", GetFaceTxt("12") supplies the text, and
        /// that text is appended to the end of the entry.
        /// </summary>
        private void Facelayout_OnSelectFace(string src)
        {
            try
            {
                if (src.IndexOf("delete") > -1)
                {
                }
                else
                {
                    src = System.Text.RegularExpressions.Regex.Replace(src, "[^0-9]+", "");

                    string txt = Consts.GetFaceTxt(src);

                    entMessage.Text += txt;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-Facelayout_OnSelectFace:" + ex.ToString());
            }
        }

        /// <summary>
        /// Same reset as in EntMessage_Focused. The attachment buttons call it so the panel never
        /// stays open over a picker or another page.
        /// </summary>
        private void HideFace()
        {
            if (slFace.IsVisible)
            {
                slFace.IsVisible = false;
                btnFace.Source = "btn_expression_n.png";
            }
        }

        /// <summary>
        /// Lets the user pick a gallery image and upload it. A cancelled picker does nothing, and a
        /// failed upload shows the String59 toast. The returned server file name is not used here.
        /// </summary>
        private async void BtnImg_Tapped(object sender, EventArgs e)
        {
            try
            {
                HideFace();

                MediaResult result = await MediaService.Instance.OpenMediaPickerAsync(MediaType.Image);

                if (result.IsSuccess)
                {
                    var uploadresult = await SendImage(result.FilePath);

                    if (!uploadresult.Item1)
                    {
                        DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-BtnImg_Tapped:" + ex.ToString());
            }
        }

        /// <summary>
        /// Uploads on a worker thread and returns success with the server's "Msg" value as the
        /// stored file name, or false with an empty string. Failure covers a "connect err" reply,
        /// an "IsError" reply that is not false, and a reply that is not a JSON object.
        /// </summary>
        private async Task<Tuple<bool, string>> SendImage(string filename)
        {
            return await Task.Run(() =>
            {
                MessageItem newmsg = new MessageItem();

                Dictionary<string, string> parameters = new Dictionary<string, string>();

                // The form fields carry the clientmsgid of a new MessageItem and the current
                // session id alongside the file. The URL adds the account id and a tick count that
                // changes on every call.
                parameters.Add("clientmsgid", newmsg.clientmsgid);
                parameters.Add("sessionid", Session.sessionid.ToString());

                string url = Config.ServerURL + "API/Client/uploadfile.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

                string result = string.Empty;

                //压缩图片
                System.IO.FileInfo file = new System.IO.FileInfo(filename);
                // Files larger than Config.Pic_Size_Max are read whole and resized to 720 by 1280
                // before upload, and smaller files go up straight from disk. If the read or resize
                // throws, nothing is uploaded and result stays empty.
                if (file.Length > Config.Pic_Size_Max)
                {
                    byte[] bytes = null;

                    try
                    {
                        //读取压缩图片流字节 
                        byte[] rawImageData = null;
                        FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                        rawImageData = new byte[fs.Length];
                        fs.Read(rawImageData, 0, (int)fs.Length);
                        fs.Close();

                        bytes = DependencyService.Get<IImageHelper>().ResizeImage(rawImageData, 720, 1280);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("DialoguePage-SendImage:" + ex.ToString());
                    }

                    if (bytes!=null)
                    {
                        result = RequestCommon.HttpGetData(url, "sendimage", bytes, filename, parameters);
                    }

                }
                else
                {
                    result = RequestCommon.HttpGetData(url, "sendimage", filename, parameters);
                }

                bool success = false;
                JObject obj = null;
                string msg = string.Empty;

                // Only the exact string "connect err" skips parsing. Any other text goes to JSON
                // parsing, and success needs a JObject whose "IsError" reads as false.
                if (string.Compare("connect err", result) != 0)
                {
                    obj = JsonConvert.DeserializeObject(result) as JObject;

                    if (obj != null && CheckData.Check_Bool(obj["IsError"]) == false)
                    {
                        success = true;
                    }
                    else
                    {
                        msg = CheckData.Check_String(obj?["Msg"]);
                    }
                }

                if (success)
                {
                    filename = obj["Msg"].ToString();

                    return Tuple.Create<bool, string>(true, filename);
                }
                else
                {
                    return Tuple.Create<bool, string>(false, string.Empty);
                }

            });
        }

        /// <summary>
        /// Builds a unique .jpg path in the public media folder, lets the camera write the photo
        /// there, and sends it through the same SendImage path as a gallery pick.
        /// </summary>
        private async void BtnShoot_Tapped(object sender, EventArgs e)
        {
            try
            {
                HideFace();

                string fileName = MediaService.Instance.GenerateUniqueFileName("jpg");
                string filePath = Path.Combine(MediaService.Instance.GetPublicDirectoryPath(), fileName);
                MediaResult result = await MediaService.Instance.TakePhotoAsync(new CameraOption { FilePath = filePath });
                if (result.IsSuccess)
                {
                    var uploadresult = await SendImage(result.FilePath);

                    if (!uploadresult.Item1)
                    {
                        DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-BtnShoot_Tapped:" + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the emoji panel and does nothing else.
        /// </summary>
        private void BtnVoice_Tapped(object sender, EventArgs e)
        {
            HideFace();
        }

        /// <summary>
        /// Opens the quick-reply list as a pushed page. A reply chosen there comes back through
        /// OnSendFastReply to FastReplySend.
        /// </summary>
        private async void BtnFastReply_Tapped(object sender, EventArgs e)
        {
            HideFace();

            FastReplyPage replaypage = new FastReplyPage();
            replaypage.OnSendFastReply += item => { FastReplySend(item); };

            await this.Navigation.PushAsync(replaypage);
        }
    }
}
