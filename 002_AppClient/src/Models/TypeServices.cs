/*
 * Describes a service type with its name, order, organization, description and serviceType label,
 * plus a selected flag for choosing it in a list.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppClient.Models
{
    public class TypeServices : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string order { get; set; }
        public string name { get; set; }
        public string organizationId { get; set; }
        public string description { get; set; }
        public string serviceType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _selected { get; set; }
        public bool selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // Only selected notifies; the other properties are plain auto-properties that
                // change without raising PropertyChanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("selected"));
            }
        }
    }
}
