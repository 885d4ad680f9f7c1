/*
 * Holds one car record (ids for brand, model, category and owner, plus plate, color and creation
 * text) and adds UI selection state on top. The selected and radio_selected setters store the
 * value and raise PropertyChanged. Changing radio_selected also raises it for RadioImageSource,
 * which maps true to radio_on.svg and false to radio_off.svg.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace AppClient.Models
{
    public class CarModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _radio_selected;
        public string _id { get; set; }
        public string created_at { get; set; }
        public string color { get; set; }
        public string brand { get; set; }
        public string modelId { get; set; }
        public string plate { get; set; }
        public string categoryId { get; set; }
        public string userId { get; set; }
        public string brandId { get; set; }
        public string model { get; set; }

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
                // Without this line, a view bound to RadioImageSource would keep showing the old
                // radio icon after the flag changes.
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

        /// <summary>
        /// Every call in this class passes an explicit name, so the CallerMemberName default is not
        /// used here.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
