/*
 * Builds the grouped fast-reply list that a page binds to. LoadItems takes snapshots of the cached
 * reply types and items and keeps the items of the given owner whose isdel is 0, filtered by an
 * optional key. It groups them by typeid, orders the groups by their type's seq and each group's
 * replies by their own seq. GroupedItems is cleared and refilled in place, so a bound list sees
 * the change through collection notifications.
 */
using AppClient.Code;
using AppClient.Code.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppClient.ViewModels
{
    /// <summary>
    /// Fast replies of one owner (0: the company's) from FastReplyCacheManger, grouped by their reply type.
    /// </summary>
    public class FastReplyViewModel
    {
        /// <summary>
        /// Each group is itself the list of its replies, with GroupName as its header, which is the
        /// shape a grouped list view expects.
        /// </summary>
        public class ReplyGroup : List<ReplyItem>
        {
            public string GroupName { get; set; }
        }

        public bool IsBusy { get; set; }
        public ObservableCollection<ReplyGroup> GroupedItems { get; } = new ObservableCollection<ReplyGroup>();

        /// <summary>
        /// A key keeps the replies whose title, content, shortcut or keywords contain it.
        /// </summary>
        public void LoadItems(string key = "", long ownerid = 0)
        {
            IsBusy = true;
            try
            {
                // ToList builds new lists, so the filtering and grouping below work on the cache
                // contents as they were at this moment.
                var types = FastReplyCacheManger.ReplyTypeList.ToList();
                var items = FastReplyCacheManger.ReplyItemList.ToList()
                    .Where(r => r.ownerid == ownerid && r.isdel == 0)
                    .Where(r => string.IsNullOrEmpty(key) || new[] { r.title, r.content, r.shortcut, r.keywords }.Any(s => s != null && s.Contains(key)));
                GroupedItems.Clear();
                // A typeid with no matching type sorts last through int.MaxValue and gets an empty
                // name below. For example, type seqs 2 and 1 put the seq-1 group first.
                foreach (var g in items.GroupBy(r => r.typeid).OrderBy(g => types.FirstOrDefault(t => t.id == g.Key)?.seq ?? int.MaxValue))
                {
                    var group = new ReplyGroup { GroupName = types.FirstOrDefault(t => t.id == g.Key)?.name ?? "" };
                    group.AddRange(g.OrderBy(r => r.seq));
                    GroupedItems.Add(group);
                }
            }
            finally
            {
                // Runs in finally, so IsBusy is cleared even when a cache read or query throws.
                IsBusy = false;
            }
        }
    }
}
