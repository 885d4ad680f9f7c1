/*
 * Lists the colleagues a chat can be handed to, grouped by operator group. LoadItems reads the
 * cached groups and operators and drops the excluded operator id. An optional key filters the
 * names. Operators are grouped by groupid, the groups are ordered by their group's seq and the
 * operators by id, and GroupedItems is refilled in place.
 */
using AppClient.Code;
using AppClient.Code.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppClient.ViewModels
{
    /// <summary>
    /// The colleagues a chat can go to, grouped by their operator group, one operator left out.
    /// </summary>
    public class TransferViewModel
    {
        public class OperatorGroup : List<DummyOperatorItem>
        {
            public string GroupName { get; set; }
        }

        public string Title { get; set; } = "转接对话";
        public bool IsBusy { get; set; }
        public ObservableCollection<OperatorGroup> GroupedItems { get; } = new ObservableCollection<OperatorGroup>();

        /// <summary>
        /// A key keeps the operators whose name or friendly name contains it.
        /// </summary>
        public void LoadItems(string key, long excludeOpId)
        {
            IsBusy = true;
            try
            {
                var groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>();
                // Null names count as empty, so an operator without a friendly name can still
                // match on operatorname. Contains is case-sensitive.
                var ops = OperatorCacheManager.GetCacheList<DummyOperatorItem>(o => o.operatorid != excludeOpId
                    && (string.IsNullOrEmpty(key) || (o.operatorname ?? "").Contains(key) || (o.friendlyname ?? "").Contains(key)));
                GroupedItems.Clear();
                // A groupid missing from the group cache sorts last through int.MaxValue and gets
                // an empty name. For example, group seqs 5 and 2 put the seq-2 group first.
                foreach (var g in ops.GroupBy(o => o.groupid).OrderBy(g => groups.FirstOrDefault(x => x.groupid == g.Key)?.seq ?? int.MaxValue))
                {
                    var group = new OperatorGroup { GroupName = groups.FirstOrDefault(x => x.groupid == g.Key)?.groupname ?? "" };
                    group.AddRange(g.OrderBy(o => o.operatorid));
                    GroupedItems.Add(group);
                }
            }
            finally
            {
                // Reset in finally, so IsBusy is cleared even when a cache read throws.
                IsBusy = false;
            }
        }
    }
}
