/*
 * Answers connectivity questions for shared code through IJudgeNetWorks, using Android's
 * ConnectivityManager from the application context. Each method reads one NetworkInfo and returns
 * false when the system supplies none.
 */
using Android.App;
using Android.Content;
using Android.Net;

using AppClient.Code;


namespace AppClient.Droid
{
    /// <summary>
    /// 判断是否连接的是否是WiFi,移动连接,或者没有连接的类
    /// </summary>
    public class JudgeNetWorks : IJudgeNetWorks
    {

        /// <summary>
        /// 测试网络是否可用
        /// </summary>		
        public  bool IsMobileConnected()
        {
            ConnectivityManager connectivityManager = ConnectivityManager.FromContext(Application.Context);
            NetworkInfo mobNetInfoActivity = connectivityManager.GetNetworkInfo(ConnectivityType.Mobile);

            if (mobNetInfoActivity != null)
            {
                // IsAvailable reports whether mobile connectivity is possible, not that a
                // connection is up, unlike the IsConnected check in IsWifiConnected.
                return mobNetInfoActivity.IsAvailable;
            }

            return false;

        }

        /// <summary>
        /// 测试网络是否可用
        /// </summary>
        public  bool IsNetWorkConnected()
        {
            ConnectivityManager connectivityManager = ConnectivityManager.FromContext(Application.Context);
            // ActiveNetworkInfo is the current default network of any type; it is null when no
            // network is active, and the method then returns false.
            NetworkInfo activeNetInfo = connectivityManager.ActiveNetworkInfo;

            if (activeNetInfo != null)
            {
                return activeNetInfo.IsAvailable;
            }

            return false;
        }

        /// <summary>
        /// 测试wifi是否连接
        /// </summary>
        public  bool IsWifiConnected()
        {
            // Reports whether Wi-Fi is connected (not only switched on). It returns false when the
            // device reports no Wi-Fi network info.
            ConnectivityManager connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(
                Context.ConnectivityService);

            NetworkInfo wifiNetInfo = connectivityManager.GetNetworkInfo(ConnectivityType.Wifi);

            if (wifiNetInfo != null)
            {
                return wifiNetInfo.IsConnected;
            }

            return false;
        }

    }
}
