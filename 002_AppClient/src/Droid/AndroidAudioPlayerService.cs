/*
 * Plays one audio clip at a time through a single Android MediaPlayer, for code that works through
 * IAudioPlayer. Callers set AudioFilePath and AudioFileName first, and PlayAudio joins them into
 * one file path and starts the player on that file. The Completion handler resets the player when
 * a clip ends, so the player is already idle when PlayAudio is next called.
 */
using Android.Media;

using AppClient.Code;


namespace AppClient.Droid
{
    public class AndroidAudioPlayerService : IAudioPlayer
    {
        string audioFileName;
        string audioFilePath;

        public MediaPlayer Player
        {
            get;
            set;
        }

        public AndroidAudioPlayerService()
        {
            Player = new MediaPlayer();
            Player.Completion += (sender, e) => {
                Player.Reset();
            };
        }

        public void PlayAudio()
        {
            // SetDataSource is only accepted in the idle state, so a clip that is still playing is
            // stopped, and the player (also stopped or paused) is reset first.
            if (Player.IsPlaying)
            {
                Player.Stop();
            }
            Player.Reset();

            // With AudioFilePath "/sdcard/rec" and AudioFileName "a.3gp", the source is
            // "/sdcard/rec/a.3gp"; a null part adds nothing to the string.
            Player.SetDataSource(AudioFilePath + "/" + AudioFileName);
            Player.Prepare();
            Player.Start();
        }

        public void StopAudio()
        {
            Player.Stop();
        }

        public void PauseAudio()
        {
            Player.Pause();
        }

        public string AudioFileName
        {
            get
            {
                return audioFileName;
            }
            set
            {
                audioFileName = value;
            }
        }

        public string AudioFilePath
        {
            get
            {
                return audioFilePath;
            }
            set
            {
                audioFilePath = value;
            }
        }
    }
}
