using System;

namespace AppClient.Code.Models
{
    /// <summary>
    /// Page-visit record within a session; ticks serves as the time stamp alongside createtime.
    /// </summary>
    public class TrackItem
    {
        //1.createtime track时间
        public DateTime createtime { get; set; }
        //2.trackid track 编号
        public string trackid { get; set; }
        //3.ticks track 时间戳
        public long ticks { get; set; }
        //4.sessionid track 会话id
        public long sessionid { get; set; }
        //6.pagerefer track访问页面来源
        public string pagerefer { get; set; }
        //7.pagetitle track 访问页标题
        public string pagetitle { get; set; }
        //8.pageurl track 访问页URL
        public string pageurl { get; set; }
    }
}
