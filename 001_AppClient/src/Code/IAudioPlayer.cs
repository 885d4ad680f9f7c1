/*
 * Contract for platform playback of an audio file found by a directory path and file name.
 */
using Xamarin.Forms;

namespace AppClient.Code
{
    public interface IAudioPlayer
    {
        void PlayAudio();

        void StopAudio();

        void PauseAudio();

        string AudioFileName { get; set; }
        string AudioFilePath { get; set; }


    }

}
