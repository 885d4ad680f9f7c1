// Stands in for the phone's soft-keyboard watcher (001's IKeyboardHelper, which DialoguePage
// subscribes to): there is no soft keyboard here, so KeyboardChanged is never raised.
using System;
using AppClient.Code;

namespace Host001
{
    public class Keyboard : IKeyboardHelper
    {
        public event EventHandler<KeyboardHelperEventArgs> KeyboardChanged { add { } remove { } }
    }
}
