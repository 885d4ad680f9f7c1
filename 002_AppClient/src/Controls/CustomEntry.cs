using System;
using Xamarin.Forms;

namespace AppClient.Controls
{
    /// <summary>
    /// An Entry that tells when the user deletes its text (the code boxes step back on it). With no
    /// keyboard renderer here, emptying the box counts as the backspace.
    /// </summary>
    public class CustomEntry : Entry
    {
        public delegate void BackspaceEventHandler(object sender, EventArgs e);

        public event BackspaceEventHandler OnBackspace;

        public CustomEntry()
        {
            TextChanged += (s, e) => { if (string.IsNullOrEmpty(e.NewTextValue) && !string.IsNullOrEmpty(e.OldTextValue)) OnBackspace?.Invoke(this, EventArgs.Empty); };
        }
    }
}
