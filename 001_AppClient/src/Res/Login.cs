/*
 * Holds numbered login messages that login code picks by the server's result. The fields are
 * public and not readonly, so any code can replace a text at run time.
 */
namespace AppClient.Res
{
    /// <summary>
    /// Login error texts, by the server's Msg (LoginPage, SynchData.AutoLogin).
    /// </summary>
    public static class Login
    {
        public static string String1 = "网络连接错误，请检查网络后重试";
        public static string String2 = "服务器返回的数据错误";
        public static string String3 = "非法的访问";
        public static string String4 = "服务错误";
        public static string String5 = "帐号已过期";
        public static string String6 = "用户名错误";
        public static string String7 = "密码错误";
        public static string String8 = "更新本地缓存错误";
        public static string String9 = "未知错误";
        public static string String10 = "登录地域限制错误";
        public static string String11 = "临时密码已过期";
        /// <summary>
        /// There is no String12 here; Main.String12 holds the text for an account taken over by
        /// another login.
        /// </summary>
        public static string String13 = "超过最大在线数";
    }
}
