/*
 * Sorts the cached sessions into four bindable lists by status: 2 for waiting, 1 for browsing,
 * EnumStatus.IsFinished for gone, and 3 or 4 for chatting. LoadItems clears all four lists and
 * walks the sessions oldest access first. It inserts each one at index 0, so every list ends
 * newest first. Later calls can put one session at the top of a list, remove a session from every
 * list, or add unread-message counts to rows already shown. Every row is a VisitorItem built by
 * ToItem.
 */
using AppClient.Code;
using AppClient.Code.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppClient.ViewModels
{
    /// <summary>
    /// VisitorsPage's view model: the cached sessions as visitors
    /// waiting (status 2), browsing (1) and gone (0), newest first; ChatsPage's chats (3 and 4).
    /// </summary>
    public class VisitorListViewModel
    {
        public string Title { get; set; } = "访客";
        public bool IsBusy { get; set; }
        public ObservableCollection<VisitorItem> WaitItems { get; } = new ObservableCollection<VisitorItem>();
        public ObservableCollection<VisitorItem> VisitItems { get; } = new ObservableCollection<VisitorItem>();
        public ObservableCollection<VisitorItem> AwayItems { get; } = new ObservableCollection<VisitorItem>();
        public ObservableCollection<VisitorItem> ChatItems { get; } = new ObservableCollection<VisitorItem>();

        public void LoadItems()
        {
            IsBusy = true;
            try
            {
                WaitItems.Clear();
                VisitItems.Clear();
                AwayItems.Clear();
                ChatItems.Clear();
                // Ascending order combined with insert-at-top reverses the sequence. Accesses at
                // 9:00, 9:05 and 9:10 end up listed as 9:10, 9:05, 9:00.
                foreach (var session in SessionCacheManager.GetSessionList().OrderBy(s => s.lastaccesstime))
                {
                    // The first matching status wins, and a session with any other status goes
                    // into no list.
                    if (session.status == 2) AddTopToWaitList(session);
                    else if (session.status == 1) AddTopToVisitList(session);
                    else if (session.status == EnumStatus.IsFinished) AddTopToAwayList(session);
                    else if (session.status == 3 || session.status == 4) AddTopToChatList(session);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void RemoveFromList(long sessionid)
        {
            // All four lists are searched. The matches are copied with ToList before removal,
            // since a collection cannot change while it is being enumerated.
            foreach (var list in new[] { WaitItems, VisitItems, AwayItems, ChatItems })
                foreach (var item in list.Where(i => i.Sessionid == sessionid).ToList()) list.Remove(item);
        }

        public void AddTopToWaitList(DummySessionItem session) => WaitItems.Insert(0, ToItem(session));
        public void AddTopToVisitList(DummySessionItem session) => VisitItems.Insert(0, ToItem(session));
        public void AddTopToAwayList(DummySessionItem session) => AwayItems.Insert(0, ToItem(session));
        public void AddTopToChatList(DummySessionItem session) => ChatItems.Insert(0, ToItem(session));

        /// <summary>Adds the new unread messages to the counts and shows each session's last message.</summary>
        public void UpdateUnreadMsg(List<UnreadMessage> msgs)
        {
            // Each message updates every row with its session id in any of the four lists.
            foreach (var msg in msgs)
                foreach (var item in WaitItems.Concat(VisitItems).Concat(AwayItems).Concat(ChatItems).Where(i => i.Sessionid == msg.sessionid))
                {
                    // Unread accumulates across calls, while LastMsg and LastTime are overwritten
                    // with the message's values.
                    item.Unread += msg.unread;
                    item.LastMsg = msg.lastmsg;
                    item.LastTime = Time(msg.lasttime);
                }
        }

        /// <summary>
        /// An unset DateTime shows as empty text. Any other time shows as hours and minutes on a
        /// 24-hour clock, e.g. 14:05.
        /// </summary>
        static string Time(DateTime time) => time == default(DateTime) ? "" : time.ToString("HH:mm");

        /// <summary>
        /// A session with no lasttime shows its lastaccesstime instead. Names and avatars come from
        /// the session's own helper methods.
        /// </summary>
        static VisitorItem ToItem(DummySessionItem s) => new VisitorItem
        {
            Sessionid = s.sessionid,
            Accessway = s.accessway,
            VisitorID = s.visitorid,
            VisitorName = s.GetVisitorName(),
            OperatorName = s.GetOperatorName(),
            LastMsg = s.lastmsg,
            LastTime = Time(s.lasttime == default(DateTime) ? s.lastaccesstime : s.lasttime),
            IPLocation = s.iplocation,
            PageRefer = s.pagerefer,
            UserAgent = s.useragent,
            Visittimes = s.visittimes,
            Status = s.status,
            Avatar = s.GetVisitorAvatar(),
            OAvatar = s.GetOperatorAvatar(),
        };
    }
}
