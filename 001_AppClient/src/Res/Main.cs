/*
 * Holds the main screens' display texts as numbered public static fields. The numbers have gaps
 * and are shared with Login, so a text is found by its field name, not by its position.
 */
namespace AppClient.Res
{
    /// <summary>
    /// Texts of the main screens: message labels in the session list, reminders, toasts and the
    /// personal page's dialogs.
    /// </summary>
    public static class Main
    {
        /// <summary>
        /// This text is for a session ended because the same account logged in somewhere else.
        /// </summary>
        public static string String12 = "您的帐号已在其他地方登录，请重新登录！";
        public static string String14 = "[图片]";
        public static string String15 = "[文件]";
        public static string String16 = "[表情]";
        /// <summary>
        /// Texts 18 to 20 are composite formats: string.Format puts a count into {0}, e.g. 3 gives
        /// a text saying there are three new sessions.
        /// </summary>
        public static string String18 = "您有{0}个新会话";
        public static string String19 = "您有{0}条新消息";
        public static string String20 = "有{0}个访客正在等待";
        public static string String36 = "[语音]";
        public static string String37 = "[视频]";
        public static string String38 = "[图文]";
        public static string String39 = "[链接]";
        public static string String40 = "[位置]";
        public static string String45 = "[卡片]";
        public static string String51 = "[模板消息]";
        public static string String59 = "操作失败，请稍后重试";
        public static string String60 = "修改登录名";
        public static string String61 = "请输入...";
        public static string String62 = "修改对外昵称";
        public static string String63 = "修改自定义签名";
        public static string String64 = "请输入密码";
        public static string String65 = "两次输入的新密码不一致";
        /// <summary>
        /// This only describes the password rule of 8 to 16 digits, letters and special signs;
        /// nothing in this class checks it.
        /// </summary>
        public static string String66 = "密码由8-16位数字、字母、特殊符号组成";
        public static string String67 = "旧密码错误";
        public static string String68 = "密码修改成功";
        public static string String69 = "已复制";
    }
}
