using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace AppClient.Helpers
{
    /// <summary>
    /// ObservableCollection that adds or replaces many items with one notification instead of one
    /// per item, so bound lists refresh once.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the ObservableRangeCollection class.
        /// </summary>
        public ObservableRangeCollection() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the ObservableRangeCollection class that contains
        /// elements copied from the specified collection and has sufficient capacity
        /// to accommodate the number of elements copied.
        /// </summary>
        /// <param name="collection">The collection whose elements are copied to the new list.</param>
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        { }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the ObservableCollection(Of T).
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            // Throws if a CollectionChanged handler is changing the collection while it is
            // notifying.
            CheckReentrancy();

            //If Action = Reset, a single reset notification is raised. (See Replace)
            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                // Writes to Items directly so that no per-item events fire; the single Reset below
                // stands in for all of them.
                foreach (var i in collection)
                    Items.Add(i);

                // Count and the indexer are announced by hand because the direct Items writes skip
                // the base notifications.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                return;
            }

            int startIndex = Count;
            // A List argument is used as-is; anything else is copied once so the same items are
            // both added and reported, e.g. 3 items added to a list of 5 are reported as one Add
            // at index 5.
            var changedItems = collection is List<T> ? (List<T>)collection : new List<T>(collection);
            foreach (var i in changedItems)
                Items.Add(i);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // An empty input still raises an Add event that carries no items.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, changedItems, startIndex));
        }

        /// <summary>
        /// Removes the first occurence of each item in the specified collection from ObservableCollection(Of T).
        /// </summary>
        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            // Removes only the first match of each item; items not present are ignored. Count and
            // Item[] changes are not raised here.
            foreach (var i in collection)
                Items.Remove(i);
            // Raises Reset even when nothing was removed.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Clears the current collection and replaces it with the specified item.
        /// </summary>
        public void Replace(T item)
        {
            ReplaceRange(new T[] { item });
        }

        /// <summary>
        /// Clears the current collection and replaces it with the specified collection.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            // Clearing Items raises no event; the Reset raised inside AddRange covers both the
            // clear and the adds.
            Items.Clear();
            AddRange(collection, NotifyCollectionChangedAction.Reset);
        }
    }
}
