/*
 * Resolves the platform's IPlatformInfoService through DependencyService once, in the static
 * constructor, and exposes it as PlatformInfo.
 */
using Xamarin.Forms;
namespace AppClient.Code
{
    /// <summary>
    /// 平台信息
    /// </summary>
    public class PlatformInfoService
    {
        public static IPlatformInfoService PlatformInfo = null;
        static PlatformInfoService()
        {
            PlatformInfo = DependencyService.Get<IPlatformInfoService>();
        }
    }
}
