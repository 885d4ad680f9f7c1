/*
 * Links a category to a service with a price, currency, time range and creation date, and carries
 * a selected flag for list selection.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppClient.Models
{
    public class CategoryService : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string categoryId { get; set; }
        public DateTime create_at { get; set; }
        public string currency { get; set; }
        public long price { get; set; }
        public string serviceId { get; set; }
        public long time_max { get; set; }
        public long time_min { get; set; }


        private bool _selected { get; set; }
        public bool selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // The event is raised inline. No other property here notifies, so only changes to
                // selected reach bound views.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("selected"));
            }
        }
        

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
