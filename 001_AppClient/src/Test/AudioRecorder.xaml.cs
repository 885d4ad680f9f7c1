/*
 * Test page that records audio with the platform recorder, plays back the last recording, and
 * plays two remote audio files. The constructor resolves the recorder and the player through
 * DependencyService and points both at the same public directory, so the player finds what the
 * recorder wrote under the shared file name. Record and play handlers are attached in OnAppearing.
 * The two download buttons fetch bytes on a background task, then load them on the main thread
 * into one SimpleAudioPlayer that is created on first use.
 */
using AppClient.Code;
using AppClient.Code.Common;
using Plugin.SimpleAudioPlayer;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Test
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecorder : ContentPage
    {
        /// <summary>
        /// Both are resolved in the constructor and share the directory path; the player gets the
        /// file name only after StartRecord succeeds.
        /// </summary>
        IAudioRecorder Recorder = null;
        IAudioPlayer Player = null;

        /// <summary>
        /// Decides whether the record button starts or stops; it becomes true only after
        /// StartRecord returns true.
        /// </summary>
        bool isRecording = false;

        /// <summary>
        /// Created by whichever download button succeeds first and then reused by both, so each new
        /// download replaces the loaded stream.
        /// </summary>
        ISimpleAudioPlayer AudioPlayer;

        public AudioRecorder()
        {
            InitializeComponent();
            Recorder = DependencyService.Get<IAudioRecorder>();
            Player = DependencyService.Get<IAudioPlayer>();

            Recorder.AudioFilePath = Xamarians.Media.MediaService.Instance.GetPublicDirectoryPath();
            Player.AudioFilePath = Xamarians.Media.MediaService.Instance.GetPublicDirectoryPath();

            btnPlayMp3.Clicked += BtnPlayMp3_Clicked;
            btnPlaywav.Clicked += BtnPlaywav_Clicked;
        }

        private void BtnPlaywav_Clicked(object sender, EventArgs e)
        {

            // The download runs off the UI thread, and only player access and label updates are
            // sent back with BeginInvokeOnMainThread.
            Task.Run(() =>
            {
                try
                {
                    string url = "https://test.example/account/100005/files/temps/chat.mp3";
                    var bytes = DownLoadFile.DownloadFile(url);


                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // A null download result plays nothing and shows no error; only exceptions
                        // reach the error label.
                        if (bytes != null)
                        {
                            // Volume 0.8 is set only when this button creates the shared player;
                            // if the other button created it, the player keeps its default volume.
                            if (AudioPlayer == null)
                            {
                                AudioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                                AudioPlayer.Volume = 0.8;
                                AudioPlayer.PlaybackEnded += Soundplayer_PlaybackEnded;
                            }

                            AudioPlayer.Load(new MemoryStream(bytes));
                            AudioPlayer.Play();
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Log("DialoguePage-VoiceMsg_OnPlayAudio:" + ex.ToString());
                    Device.BeginInvokeOnMainThread(() => lbError.Text = ex.Message);
                }
            });
        }

        void Soundplayer_PlaybackEnded(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                LogHelper.Log("DialoguePage-VoiceMsg_OnPlayAudio:" + ex.ToString());

            }
        }

        private void BtnPlayMp3_Clicked(object sender, EventArgs e)
        {

            Task.Run(() =>
            {
                try
                {
                    string url = "https://test.example/account/100005/files/temps/chat.wav";
                    var bytes = DownLoadFile.DownloadFile(url);


                    Device.BeginInvokeOnMainThread(() =>
                    {

                        if (bytes != null)
                        {
                            if (AudioPlayer == null)
                            {
                                AudioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                                AudioPlayer.PlaybackEnded += Soundplayer_PlaybackEnded;
                            }

                            AudioPlayer.Load(new MemoryStream(bytes));
                            AudioPlayer.Play();
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Log("DialoguePage-VoiceMsg_OnPlayAudio:" + ex.ToString());
                    Device.BeginInvokeOnMainThread(() => lbError.Text = ex.Message);

                }
            });


        }

        void OnPressStart(object args)
        {
        }

        void OnPressEnd(object args)
        {

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removed first, so a page shown again keeps one handler for each button.
            btnRecord.Clicked -= BtnRecord_Clicked;
            btnPlay.Clicked -= BtnPlay_Clicked;
            btnRecord.Clicked += BtnRecord_Clicked;
            btnPlay.Clicked += BtnPlay_Clicked;

        }

        private void BtnPlay_Clicked(object sender, System.EventArgs e)
        {
            // An empty name means nothing has been recorded yet on this page.
            if (string.IsNullOrEmpty(Recorder.AudioFileName))
                return;

            // This is the same directory and name the recorder wrote to; PlayAudio itself relies
            // on the player's own copies of these values.
            var Path = System.IO.Path.Combine(Recorder.AudioFilePath, Recorder.AudioFileName);

            if (System.IO.File.Exists(Path))
            {
                Player.PlayAudio();
            }
            else
            {
                // The alert title and message read "Notice" and "Recording file not found".
                DisplayAlert("提示", "未找到录音文件", "OK");
            }
        }

        private void BtnRecord_Clicked(object sender, System.EventArgs e)
        {
            if (!isRecording)
            {
               // Each recording gets a new GUID name, so earlier files are not overwritten; the
               // extension is .amr by default and .wav on iOS.
               var audioFileName = System.Guid.NewGuid().ToString() + ".amr";
                if (Device.RuntimePlatform == "iOS")
                {
                    audioFileName = System.Guid.NewGuid().ToString() + ".wav";
                }

                Recorder.AudioFileName = audioFileName;
                // When this returns false, the recorder is stopped and the page state is left
                // alone, so the button stays ready to start again.
                bool isMic = Recorder.StartRecord();
                if (!isMic)
                {
                    Recorder.StopRecord();
                }
                else
                {
                    //文件名绑定
                    Player.AudioFileName = audioFileName;
                    btnRecord.Text = "正在录音...";
                    isRecording = true;
                }
            }
            else
            {
                // The text returns to "Start recording", and the file name stays set so the play
                // button can find the finished file.
                btnRecord.Text = "开始录音";
                Recorder.StopRecord();
                isRecording = false;
            }
        }
    }
}
