// Stand-in for Syncfusion.Licensing (not served here; the real licence is paid). No key is valid
// here and none is made: RegisterLicense changes nothing, so the controls stay unlicensed and,
// as the unlicensed library does, say so once on the screen (the first Syncfusion control put on
// a page prints "~~ Syncfusion licence: unlicensed (trial notice)" through the printing seam).
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms;

[assembly: InternalsVisibleTo("Syncfusion.SfCalendar.XForms")]
[assembly: InternalsVisibleTo("Syncfusion.SfComboBox.XForms")]

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static int noticeShown;

        // The key is not checked against anything: no key counts as valid here.
        public static void RegisterLicense(string licenseKey)
        {
        }

        // Called by each control when it is first put on a page; prints once per process.
        internal static void ShowTrialNotice()
        {
            if (Interlocked.Exchange(ref noticeShown, 1) == 0)
                MessagingCenter.Send<object, string>(new object(), "FormsHost.Print", "~~ Syncfusion licence: unlicensed (trial notice)");
        }
    }
}
