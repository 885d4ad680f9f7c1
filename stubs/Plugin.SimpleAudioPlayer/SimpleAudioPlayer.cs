// Stand-in for Xam.Plugin.SimpleAudioPlayer (not served here): there is no sound device, so Play
// prints "~~ play <what was loaded>" through the FormsHost printing seam and ends the playback
// (PlaybackEnded) after the clip's duration when it can be read (a WAV header), else after 1 s.
using System;
using System.IO;
using Xamarin.Forms;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        event EventHandler PlaybackEnded;
        bool IsPlaying { get; }
        double Volume { get; set; }
        void Load(string fileName);
        void Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        static readonly Lazy<ISimpleAudioPlayer> current = new Lazy<ISimpleAudioPlayer>(() => new SimpleAudioPlayer());

        public static ISimpleAudioPlayer Current => current.Value;

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayer();
    }

    class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        string loaded;
        TimeSpan duration;
        int playCount;   // a Stop or a new Play makes the pending end of the earlier one stale

        public event EventHandler PlaybackEnded;
        public bool IsPlaying { get; private set; }
        public double Volume { get; set; } = 1.0;

        public void Load(string fileName)
        {
            loaded = fileName;
            duration = TimeSpan.FromSeconds(1);
        }

        public void Load(Stream audioStream)
        {
            var bytes = new MemoryStream();
            audioStream.CopyTo(bytes);
            byte[] data = bytes.ToArray();
            loaded = "audio (" + data.Length + " bytes)";
            duration = WavDuration(data) ?? TimeSpan.FromSeconds(1);
        }

        static TimeSpan? WavDuration(byte[] d)
        {
            if (d.Length < 44 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F' || d[8] != 'W') return null;
            int byteRate = BitConverter.ToInt32(d, 28);
            return byteRate > 0 ? TimeSpan.FromSeconds((double)(d.Length - 44) / byteRate) : (TimeSpan?)null;
        }

        public void Play()
        {
            if (loaded == null) return;
            int mine = ++playCount;
            IsPlaying = true;
            Print("~~ play " + loaded);
            Device.StartTimer(duration, () =>
            {
                if (mine == playCount && IsPlaying)
                {
                    IsPlaying = false;
                    PlaybackEnded?.Invoke(this, EventArgs.Empty);
                }
                return false;
            });
        }

        public void Stop()
        {
            playCount++;
            IsPlaying = false;
            Print("~~ stop");
        }

        static void Print(string line)
        {
            MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", line);
        }
    }
}
