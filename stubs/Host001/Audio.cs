// Stands in for the phone's audio player and recorder (001's IAudioPlayer, IAudioRecorder): there
// is no sound device, so each prints what it would do ("~~ play …", "~~ record …").
using System.IO;
using AppClient.Code;

namespace Host001
{
    public class AudioPlayer : IAudioPlayer
    {
        public string AudioFileName { get; set; }
        public string AudioFilePath { get; set; }

        public void PlayAudio() => Program.Print("play " + Path.Combine(AudioFilePath ?? "", AudioFileName ?? ""));
        public void StopAudio() => Program.Print("stop playing " + AudioFileName);
        public void PauseAudio() => Program.Print("pause " + AudioFileName);
    }

    public class AudioRecorder : IAudioRecorder
    {
        public string AudioFileName { get; set; }
        public string AudioFilePath { get; set; }

        public void RequestPermissions() { }

        /// <summary>No microphone: says so and reports that recording did not start.</summary>
        public bool StartRecord()
        {
            Program.Print("record " + Path.Combine(AudioFilePath ?? "", AudioFileName ?? "") + " (no microphone)");
            return false;
        }

        public void StopRecord() => Program.Print("stop recording " + AudioFileName);
    }
}
