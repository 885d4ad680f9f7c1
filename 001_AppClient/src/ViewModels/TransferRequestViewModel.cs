/*
 * Keeps a bindable list of the cached transfer requests. LoadItems rebuilds the whole list from
 * the cache, newest lasttransfertime first. RemoveFromList drops one session's entries without
 * reloading.
 */
using AppClient.Code;
using AppClient.Code.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppClient.ViewModels
{
    /// <summary>
    /// The transfer requests colleagues sent to this operator (SessionCacheManager's TransferItem cache), newest first.
    /// </summary>
    public class TransferRequestViewModel
    {
        public string Title { get; set; } = "转接请求";
        public bool IsBusy { get; set; }
        public ObservableCollection<TransferItem> TransferItems { get; } = new ObservableCollection<TransferItem>();

        public void LoadItems()
        {
            IsBusy = true;
            try
            {
                TransferItems.Clear();
                // Clearing and re-adding in place keeps the same collection instance, so a bound
                // list view stays attached.
                foreach (var item in SessionCacheManager.GetCacheList<TransferItem>().OrderByDescending(t => t.lasttransfertime))
                    TransferItems.Add(item);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void RemoveFromList(long sessionid)
        {
            // The matches are copied with ToList first, because changing an ObservableCollection
            // while enumerating it throws. Every entry with that session id is removed.
            foreach (var item in TransferItems.Where(t => t.sessionid == sessionid).ToList())
                TransferItems.Remove(item);
        }
    }
}
