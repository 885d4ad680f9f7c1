using System;
using System.Collections.Generic;
using AppClient.Code.Models;

namespace AppClient.Code
{
    /// <summary>
    /// Data of one long-poll reply: the server's marks, which the next request sends back, and
    /// what changed since them.
    /// </summary>
    public class DummySynchData
    {
        public long ticks { get; set; }
        public long sticks { get; set; }
        public long mticks { get; set; }
        public long tticks { get; set; }
        public long oticks { get; set; }
        public List<DummySessionItem> sessions { get; set; }
        public List<MessageItem> msgs { get; set; }
        public List<TrackItem> tracks { get; set; }
    }

    /// <summary>
    /// An operator as the live sync reports it (built from the cached DummyOperatorItem).
    /// </summary>
    public class OperatorItem
    {
        public long operatorid { get; set; }
        public string operatorname { get; set; }
        public string friendlyname { get; set; }
        public long groupid { get; set; }
        public long roleid { get; set; }
        public string avatar { get; set; }
        public int status { get; set; }
        public DateTime lastlogintime { get; set; }
    }
}
