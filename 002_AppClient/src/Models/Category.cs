/*
 * Describes a category with a name, description, sort order, organization and image, plus a
 * selected flag whose setter raises PropertyChanged directly.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppClient.Models
{
    public class Category : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public long order { get; set; }
        public string organizationId { get; set; }
        public string image { get; set; }

        public string icon
        {
            get
            {
                // Built from name on each read: "Wash" gives "wash_category.png". The name must be
                // non-null or ToLower throws.
                return name.ToLower() + "_category.png";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _selected { get; set; }
        public bool selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("selected"));
            }
        }
    }
}
