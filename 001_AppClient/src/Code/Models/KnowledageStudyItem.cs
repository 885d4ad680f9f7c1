/*
 * Defines three plain records around a question: a per-question total and two entries whose
 * constructors stamp createtime with local DateTime.Now.
 */
using System;

namespace AppClient.Code.Models
{
    /// <summary>
    /// Unlike the other two types, this one has no id or createtime, only questionid, question text
    /// and a total.
    /// </summary>
    public class KnowledageHotTopicCount
    {
        public long questionid { get; set; }
        public string question { get; set; }
        public int total { get; set; }
    }


    public class KnowledageHotTopicItem
    {
        public KnowledageHotTopicItem()
        {
            createtime = DateTime.Now;
        }
        public long id { get; set; }
        public long questionid { get; set; }
        public string question { get; set; }
        public DateTime createtime { get; set; }
        public int isdel { get; set; }
        public int operatorid { get; set; }
    }

    public class KnowledageStudyItem
    {
        public KnowledageStudyItem()
        {
            createtime = DateTime.Now;
        }
        public long id { get; set; }
        public string question { get; set; }
        /// <summary>
        /// sessionid is a string here, while DummySessionItem.sessionid is a long, so values must
        /// be converted between the two.
        /// </summary>
        public string sessionid { get; set; }
        public string visitorid { get; set; }
        public DateTime createtime { get; set; }
        public int isdel { get; set; }
        public int operatorid { get; set; }
        public int state { get; set; }
    }

}
