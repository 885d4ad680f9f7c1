/*
 * Keeps an entry to at most nine digits. When a change leaves non-digit text or more than nine
 * characters, the text is put back to the last accepted value; blank text is accepted and stored.
 */
using Xamarin.Forms;

namespace AppClient.Triggers
{
    public class BsnValidationTriggerAction : TriggerAction<Entry>
    {
        string _prevValue = string.Empty;
        protected override void Invoke(Entry entry)
        {
            // Digits only: the integer style takes no sign, so "-5" does not pass.
            bool isNumericBsn = int.TryParse(entry.Text, System.Globalization.NumberStyles.None, null, out int n);

            if (!string.IsNullOrWhiteSpace(entry.Text))
            {
                if (entry.Text.Length > 9 || !isNumericBsn)
                {
                    entry.Text = _prevValue;
                    return;
                }
            }
            _prevValue = entry.Text;
        }
    }
}
