/*
 * Plain view shapes: a booking slot split into hour and minutes, a menu entry whose selected flag
 * notifies bindings, and the item of the template data store.
 */
using System.ComponentModel;

namespace AppClient.Models
{
    /// <summary>
    /// A half-hour booking slot.
    /// </summary>
    public class BlocksModel
    {
        public string Id { get; set; }
        public int Hour { get; set; }
        public int Minutes { get; set; }
        public string Name { get; set; }
    }

    public class HomeMenuItem : INotifyPropertyChanged
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }

        private bool _selected;
        public bool selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // Raises the event on every set, even when the value is unchanged. The name passed
                // must match the property's lower-case spelling, "selected", or bindings miss the
                // change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("selected"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The item of the template data store (MockDataStore).
    /// </summary>
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
