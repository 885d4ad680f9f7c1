// Stand-in for Syncfusion.Buttons.XForms (not served here): SfRadioGroupKey is the page resource
// that would group radio buttons; the app declares one and puts no button in it.
namespace Syncfusion.XForms.Buttons
{
    public class SfRadioGroupKey
    {
    }
}
