using AppClient.Code;
using AppClient.Code.Models;
using System.Collections.Generic;

namespace AppClient.ViewModels
{
    /// <summary>
    /// DialoguePage's view model: the visitor's name and the cached
    /// messages of the session. Loading raises AppGlobal.CurrentSelectedMsgTicks to the newest
    /// message shown, so "chatupdate" brings only later ones.
    /// </summary>
    public class DialogueViewModel
    {
        public string VisitorName { get; set; }
        public long Sessionid { get; set; }
        public bool IsBusy { get; set; }
        public List<MessageItem> MessageItems { get; set; } = new List<MessageItem>();

        public void LoadItems()
        {
            IsBusy = true;
            long sessionid = Sessionid;
            MessageItems = SessionCacheManager.GetDisplayMessages(m => m.sessionid == sessionid, ref AppGlobal.CurrentSelectedMsgTicks);
            IsBusy = false;
        }
    }
}
