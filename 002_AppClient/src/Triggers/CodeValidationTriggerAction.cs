/*
 * Keeps an entry to a single character that parses as an integer, and puts back the last accepted
 * text when a change is longer or doesn't parse. Blank or whitespace-only text is accepted and
 * becomes the stored value.
 */
using Xamarin.Forms;

namespace AppClient.Triggers
{
    public class CodeValidationTriggerAction : TriggerAction<Entry>
    {
        string _prevValue = string.Empty;
        protected override void Invoke(Entry entry)
        {
            bool isNumericCode = int.TryParse(entry.Text, out int n);

            if (!string.IsNullOrWhiteSpace(entry.Text))
            {
                if (entry.Text.Length > 1 || !isNumericCode)
                {
                    entry.Text = _prevValue;
                    return;
                }
            }
            _prevValue = entry.Text;
        }
    }
}
