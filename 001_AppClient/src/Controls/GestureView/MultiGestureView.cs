using System;
using Xamarin.Forms;

namespace AppClient.Controls.GestureView
{
    /// <summary>
    /// A view that takes a long press. The platform renderer calls
    /// LongPressedHandler on a long press and TappedHandler on a click; the first raises LongPressed.
    /// </summary>
    public class MultiGestureView : ContentView
    {
        public event EventHandler LongPressed;
        public EventHandler LongPressedHandler;
        public EventHandler TappedHandler;

        public MultiGestureView()
        {
            LongPressedHandler = (s, e) => LongPressed?.Invoke(this, e);
        }
    }
}
