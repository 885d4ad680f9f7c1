/*
 * Exposes a platform keyboard-change event to shared code. Adding or removing a handler first
 * resolves the platform IKeyboardHelper through DependencyService, only once, then attaches the
 * handler to that object's KeyboardChanged event.
 */
using System;
using Xamarin.Forms;

namespace AppClient.Code
{
    /// <summary>
    /// ipad 的键盘有一些问题
    /// </summary>
    public static class KeyboardHelper
    {
        static IKeyboardHelper keyboardHelper = null;
        /// <summary>
        /// No handler list is kept here; subscriptions live on the resolved platform object.
        /// </summary>
        public static event EventHandler<KeyboardHelperEventArgs> KeyboardChanged
        {
            add
            {
                Init();
                keyboardHelper.KeyboardChanged += value;
            }
            remove
            {
                Init();
                keyboardHelper.KeyboardChanged -= value;
            }
        }

        public static void Init()
        {
            if (keyboardHelper == null)
            {
                keyboardHelper = DependencyService.Get<IKeyboardHelper>();
            }
        }
    }

    public class KeyboardHelperEventArgs : EventArgs
    {
        public bool Visible { get; set; }

        public double Height { get; set; }

        public uint Duration { get; set; }
    }
}
