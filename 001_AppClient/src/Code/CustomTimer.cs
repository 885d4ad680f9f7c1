/*
 * Repeats a callback at a fixed interval on the Xamarin.Forms device timer until stopped. Start
 * takes the current source's token, and Stop swaps in a fresh source and cancels the old one.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace AppClient.Code
{
    public class CustomTimer
    {
        private readonly TimeSpan _timeSpan;
        private readonly Action _callback;

        /// <summary>
        /// Each timer has its own source, so stopping one timer cancels only that timer.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public CustomTimer(TimeSpan timeSpan, Action callback)
        {
            _timeSpan = timeSpan;
            _callback = callback;

            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void Start()
        {
            // Captured once, so this loop keeps watching the source that was current at Start,
            // even after Stop replaces it.
            var cancellationToken = _cancellationTokenSource.Token;

            // Returning false ends the device timer, so a stopped loop exits at its next tick
            // without invoking the callback.
            Device.StartTimer(_timeSpan, () => {
                if (cancellationToken.IsCancellationRequested)
                    return false;

                _callback.Invoke();

                return true;
            });
        }

        public void Stop()
        {
            var cts = Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource());
            cts.Cancel();
        }
    }
}
