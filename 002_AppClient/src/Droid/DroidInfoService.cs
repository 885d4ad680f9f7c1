/*
 * Returns the app's version name, which the Android package manager reports for the app's own
 * package, to code that uses IPlatformInfoService.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;

using AppClient.Code;

namespace AppClient.Droid
{
    public class DroidInfoService : IPlatformInfoService
    {
        public string GetAppVersion()
        {
            Context context = Application.Context;
            PackageInfo pi = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Configurations);

            return pi.VersionName;
        }
    }
}
