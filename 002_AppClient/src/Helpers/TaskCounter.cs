/*
 * Counts down once a second on a background task, starting at the given number of seconds and
 * ending at zero. Each remaining count is sent as a TickedMessage under the key "TickedMessage" on
 * the main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using AppClient.Messages;

namespace AppClient.Helpers
{
    public class TaskCounter
    {
        public async Task RunCounter(CancellationToken token, int time)
        {
            var minutesTime = 0;
            var secondsTime = time;
            // minutesTime is zero, so the total equals time; for example, time 3 sends 3, 2, 1, 0,
            // which is four messages over about four seconds.
            var totalTime = minutesTime * 60 + secondsTime;
            int _current = totalTime;

            await Task.Run(async () =>
            {
                while (_current >= 0)
                {
                    // Cancellation is checked only before each tick, so stopping can lag up to a
                    // second and surfaces as an OperationCanceledException to the caller.
                    token.ThrowIfCancellationRequested();
                    TickedMessage message = new TickedMessage
                    {
                        Message = _current.ToString()
                    };

                    Device.BeginInvokeOnMainThread(() => {
                        MessagingCenter.Send(message, "TickedMessage");
                    });

                    await Task.Delay(1000);

                    _current--;
                }
            }, token);
        }
    }
}
