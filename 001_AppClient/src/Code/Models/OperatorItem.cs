/*
 * Defines two operator shapes. SimpleOperatorItem carries a few identity and avatar fields.
 * DummyOperatorItem carries the full profile plus status, with read-only properties that turn
 * avatar and status into display values. DummySessionItem reads DummyOperatorItem entries from
 * OperatorCacheManager.
 */
using System;

namespace AppClient.Code.Models
{
    public class SimpleOperatorItem
    {
        public long operatorid { get; set; }
        public string operatorname { get; set; }
        public string friendlyname { get; set; }
        public string signature { get; set; }
        public long groupid { get; set; }
        public string avatar { get; set; }
        public int sex { get; set; }
    }

    /// <summary>
    /// 客服缓存
    /// </summary>
    public class DummyOperatorItem
    {
        public long operatorid { get; set; }
        public string operatorname { get; set; }
        public string friendlyname { get; set; }
        public string signature { get; set; }
        public long groupid { get; set; }
        public long roleid { get; set; }
        public string avatar { get; set; }
        public int sex { get; set; }
        public string mobile { get; set; }
        public string tel { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string weixin { get; set; }
        public string qq { get; set; }
        public string postcode { get; set; }
        public int age { get; set; }
        public string country { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public int status { get; set; }
        public DateTime lastlogintime { get; set; }
        public string lastloginip { get; set; }
        public string lastloginlocation { get; set; }
        public long ticks { get; set; }
        /// <summary>
        /// Returns staff.png for a null or empty avatar, otherwise the avatar prefixed with
        /// Config.AvatarURL, the same rule DummySessionItem.GetOperatorAvatar applies.
        /// </summary>
        public string operatoravatar
        {
            get
            {
                return string.IsNullOrEmpty(avatar) ? "staff.png" : $"{Config.AvatarURL}{avatar}";
            }
        }
        public string operatorstatus {
            get {
                // Maps status 0 to 3 to fixed labels for offline, online, away and busy. Any other
                // value, including a negative one, falls through to the last label.
                return status == 0 ? "离线" : status == 1 ? "在线" : status == 2 ? "离开" : status == 3 ? "忙碌" : "隐身";
            }
        }
        public string statuscolor {
            get
            {
                // Follows status the same way as operatorstatus: 0 and 2 share one colour, and
                // every value outside 0–3 gets the last colour.
                return status == 0 ? "#cccccc" : status == 1 ? "#52f30c" : status == 2 ? "#cccccc" : status == 3 ? "#ed4239" : "#f27f0c";
            }
        }

        public string wxqrcode { get; set; }
    }
}
