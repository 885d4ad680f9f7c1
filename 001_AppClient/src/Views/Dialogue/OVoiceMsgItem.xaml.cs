/*
 * Shows one voice message as a play/stop toggle but does not play audio itself. Init works out the
 * clip URL from the decoded content. Each tap raises OnPlayVoice or OnStopPlayVoice with that URL,
 * flips IsPlaying and swaps the icon. Outside code clears the playing flag by calling SetState
 * with ended set.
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
    public partial class OVoiceMsgItem : StackLayout
    {
        MessageItem message;
        string voiceurl = string.Empty;
        bool autoreply = false;
        /// <summary>
        /// This flag is local to the item. It flips on every tap, even when no handler is attached.
        /// </summary>
        bool IsPlaying = false;

        public event OnPlayVoiceHandler OnPlayVoice;
        public event OnStopPlayVoiceHandler OnStopPlayVoice;

        public OVoiceMsgItem()
        {
            InitializeComponent();
        }
        public OVoiceMsgItem(MessageItem msg,bool auto=false)
        {
            InitializeComponent();
            autoreply = auto;
            message = msg;
            Init();
        }
        private void Init()
        {
            try
            {
                if (message == null)
                    return;
                labName.Text = (autoreply? "系统":message.sendername) + " " + message.createtime.ToString("HH:mm");
                string cont = HttpUtility.UrlDecode(message.content);
                // Content with "http" anywhere in it is kept as it is. Anything else gets
                // Config.UploadURL in front, so "v/a.amr" becomes Config.UploadURL + "v/a.amr". If
                // Init returns early or throws, voiceurl stays empty and taps are ignored.
                voiceurl = cont.IndexOf("http") > -1 ? cont:Config.UploadURL + cont;
            }
            catch (Exception ex)
            {
                LogHelper.Log("OVoiceMsgItem-Init:" + ex.ToString());
            }
        }

        private void OnComponentTapped(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(voiceurl))
                {
                    // The choice of event uses the state before this tap, so the first tap raises
                    // OnPlayVoice and the second raises OnStopPlayVoice.
                    if(!IsPlaying)
                    {
                        OnPlayVoice?.Invoke(this, voiceurl);
                    }
                    else
                    {
                        OnStopPlayVoice?.Invoke(this, voiceurl);
                    }
                    // The flip happens after the handler runs. If a handler throws, the flag and
                    // the icon stay unchanged and the error is logged.
                    IsPlaying = !IsPlaying;
                    SetState(IsPlaying);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("OVoiceMsgItem-OnComponentTapped:" + ex.ToString());
            }
        }

        /// <summary>
        /// Changes the icon; the clip's end (ended) also resets IsPlaying, so the next tap plays again.
        /// </summary>
        public void SetState(bool playing, bool ended = false)
        {
            if (ended) IsPlaying = false;
            // Only "playing" picks the icon, and "ended" never does. SetState(false, true) resets
            // the flag and shows the still icon, while SetState(true, true) resets the flag but
            // still shows the animated one.
            if(playing)
            {
                speakImage.Source = "speakRightG.gif";
            }
            else
            {
                speakImage.Source = "speakRight.png";
            }
        }
    }
}
