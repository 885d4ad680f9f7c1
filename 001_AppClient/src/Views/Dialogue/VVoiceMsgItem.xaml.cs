/*
 * Shows one voice message as a tappable speaker icon that starts or stops playback through events.
 * The message constructor resolves the audio address once; each tap raises the play or stop event
 * with it, flips the playing flag and swaps the icon. The playback handler should call SetState
 * with ended set when audio finishes.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VVoiceMsgItem : StackLayout
    {

        private MessageItem message;
        private string voiceurl = string.Empty;
        private bool IsPlaying = false;
        /// <summary>
        /// Leaves voiceurl empty, so taps on an item built this way do nothing.
        /// </summary>
        public VVoiceMsgItem()
        {
            InitializeComponent();
        }

        public event OnPlayVoiceHandler OnPlayVoice;

        public event OnStopPlayVoiceHandler OnStopPlayVoice;


        public VVoiceMsgItem(MessageItem msg)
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
                var url = System.Web.HttpUtility.UrlDecode(message.content);
                // An address containing "http" anywhere is kept as is; otherwise it is treated as
                // relative, e.g. content "a%2Fb.amr" decodes to "a/b.amr" and becomes
                // Config.UploadURL + "a/b.amr".
                voiceurl = url.IndexOf("http") > -1 ? url : Config.UploadURL + url;
            }
            catch (Exception ex)
            {
                LogHelper.Log("VVoiceMsgItem-Init:" + ex.ToString());
            }
        }

        public void SetState(bool playing, bool ended = false)
        {
            // Only ended clears the flag; SetState(false) alone changes the icon, but the next tap
            // would still raise the stop event.
            if (ended) IsPlaying = false;
            if (playing)
            {
                speakImage.Source = "speakLeftG.gif";
            }
            else
            {
                speakImage.Source = "speakLeft.png";
            }
        }

        private void OnComponentTapped(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(voiceurl))
                {
                    if (!IsPlaying)
                    {
                        if (OnPlayVoice != null)
                        {
                            OnPlayVoice(this, voiceurl);
                        }
                    }
                    else
                    {
                        if (OnStopPlayVoice != null)
                        {
                            OnStopPlayVoice(this, voiceurl);
                        }
                    }
                    // The flag flips even when no handler is attached.
                    IsPlaying = !IsPlaying;
                    SetState(IsPlaying);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("VVoiceMsgItem-OnComponentTapped:" + ex.ToString());
            }
        }
    }
}
