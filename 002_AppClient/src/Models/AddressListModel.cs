/*
 * Holds one address entry for a selectable list. It keeps the entry's id, display name, street and
 * city alongside the full AddressModel, plus two independent selection flags. Setting either flag
 * raises PropertyChanged so bound views refresh. The radio flag also re-announces
 * RadioImageSource, whose icon file name is derived from it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppClient.Models
{
    public class AddressListModel : INotifyPropertyChanged
    {
        private bool _radio_selected;
        public string _id { get; set; }
        public AddressModel model { get; set; }
        public string name { get; set; }
        public string street { get; set; }
        public string city { get; set; }

        private bool _selected { get; set; }
        public bool selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                OnPropertyChanged("selected");
            }
        }


        public bool radio_selected
        {
            get { return _radio_selected; }
            set
            {
                _radio_selected = value;
                OnPropertyChanged("radio_selected");
                // RadioImageSource has no setter of its own, so this second notification is the
                // only way listeners learn that the icon changed.
                OnPropertyChanged("RadioImageSource");
            }
        }

        public string RadioImageSource
        {
            get
            {
                if (radio_selected)
                {
                    return "radio_on.svg";
                }
                else
                {
                    return "radio_off.svg";
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
