// Stands in for the phone's package info (001's IPlatformInfoService): the app's version is the
// AppClient001 assembly's version.
using AppClient.Code;

namespace Host001
{
    public class PlatformInfo : IPlatformInfoService
    {
        public string GetAppVersion() => typeof(AppClient.App).Assembly.GetName().Version.ToString();
    }
}
