/*
 * Holds one customer record as a flat set of settable properties with no logic. Its customid
 * string is also carried by CustomTagItem rows, and CRMContent gathers many of these records in a
 * list. Unset DateTime properties stay DateTime.MinValue and numeric ones stay zero.
 */
using System;

namespace AppClient.Code.Models
{
    public class CustomItem
    {
        public string customid { get; set; }
        public int channel { get; set; }
        public string channelnote { get; set; }
        public string webid { get; set; }
        public string oaid { get; set; }
        public string oamark { get; set; }
        public string appid { get; set; }
        public string appmark { get; set; }
        public string wxid { get; set; }
        public string wxuin { get; set; }
        public string name { get; set; }
        public int age { get; set; }
        public int sex { get; set; }
        public string tel { get; set; }
        public string qq { get; set; }
        public string weixin { get; set; }
        public string weibo { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string remark { get; set; }
        public string company { get; set; }
        public string os { get; set; }
        public string browser { get; set; }
        public string pageurl { get; set; }
        public string pagetitle { get; set; }
        public string pagerefer { get; set; }
        public string searchkey { get; set; }
        public string country { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        /// <summary>
        /// Unlike DSItem, this type has no constructor to stamp createtime or updatetime, so a new
        /// instance reads DateTime.MinValue until the caller sets them.
        /// </summary>
        public DateTime createtime { get; set; }
        public DateTime updatetime { get; set; }
        public long modifier { get; set; }
        public long owner { get; set; }
        public string shares { get; set; }
        public int isdel { get; set; }
        public long groupid { get; set; }
        public string tags { get; set; }
        /// <summary>
        /// ticks is a separate long, and nothing here keeps it in step with createtime or
        /// updatetime.
        /// </summary>
        public long ticks { get; set; }
        public string contact { get; set; }
    }
}
