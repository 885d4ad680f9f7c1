// Stand-in for Plugin.MediaManager, 0.4 API (not served here): there is no screen or sound
// device, so playing a video prints "~~ play video <url>" through the FormsHost printing seam and
// reports its course through the status and progress events: Loading, Playing (progress 0), and
// after 1 s progress 1 and Stopped (the clip's length is unknown here). No address: Failed.
using System;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Xamarin.Forms;

namespace Plugin.MediaManager.Abstractions.Enums
{
    public enum MediaPlayerStatus
    {
        Stopped,
        Paused,
        Playing,
        Loading,
        Buffering,
        Failed
    }
}

namespace Plugin.MediaManager.Abstractions.EventArguments
{
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(MediaPlayerStatus status) { Status = status; }
        public MediaPlayerStatus Status { get; }
    }

    public class PlayingChangedEventArgs : EventArgs
    {
        public PlayingChangedEventArgs(double progress) { Progress = progress; }
        public double Progress { get; }   // 0..1
    }
}

namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaManager
    {
        event EventHandler<StatusChangedEventArgs> StatusChanged;
        event EventHandler<PlayingChangedEventArgs> PlayingChanged;
        MediaPlayerStatus Status { get; }
        void Play(string url);
        void Stop();
    }
}

namespace Plugin.MediaManager
{
    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManager();
    }

    class MediaManager : IMediaManager
    {
        int playCount;   // a Stop or a new Play makes the pending end of the earlier one stale

        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<PlayingChangedEventArgs> PlayingChanged;
        public MediaPlayerStatus Status { get; private set; } = MediaPlayerStatus.Stopped;

        public void Play(string url)
        {
            int mine = ++playCount;
            if (string.IsNullOrEmpty(url))
            {
                SetStatus(MediaPlayerStatus.Failed);
                return;
            }
            SetStatus(MediaPlayerStatus.Loading);
            Print("~~ play video " + url);
            SetStatus(MediaPlayerStatus.Playing);
            PlayingChanged?.Invoke(this, new PlayingChangedEventArgs(0));
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (mine == playCount && Status == MediaPlayerStatus.Playing)
                {
                    PlayingChanged?.Invoke(this, new PlayingChangedEventArgs(1));
                    SetStatus(MediaPlayerStatus.Stopped);
                }
                return false;
            });
        }

        public void Stop()
        {
            playCount++;
            if (Status == MediaPlayerStatus.Stopped) return;
            if (Status != MediaPlayerStatus.Failed) Print("~~ stop video");
            SetStatus(MediaPlayerStatus.Stopped);
        }

        void SetStatus(MediaPlayerStatus status)
        {
            Status = status;
            StatusChanged?.Invoke(this, new StatusChangedEventArgs(status));
        }

        static void Print(string line)
        {
            MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", line);
        }
    }
}
