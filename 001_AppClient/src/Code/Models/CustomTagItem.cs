/*
 * Holds one row tying a tagid to a customid string; createtime stays DateTime.MinValue until set.
 */
using System;

namespace AppClient.Code.Models
{
    public class CustomTagItem
    {
        public long id { get; set; }
        public long tagid { get; set; }
        public string customid { get; set; }
        public int isdel { get; set; }
        public DateTime createtime { get; set; }
        public long operatorid { get; set; }
        public long ticks { get; set; }
    }
}
