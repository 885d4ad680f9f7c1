/*
 * Pairs a session's last message text and time with an unread count.
 */
using System;

namespace AppClient.Code.Models
{
    public class UnreadMessage
    {
        public string lastmsg { get; set; }
        public DateTime lasttime { get; set; }
        public int unread { get; set; }
        public long sessionid { get; set; }
    }
}
