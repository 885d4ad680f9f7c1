/*
 * Pairs a service with a category's price and time range for display, adding a service name, a
 * description and two selection flags. ServiceName, selected and RadioSelected raise
 * PropertyChanged through OnPropertyChanged, and RadioSelected also announces RadioImageSource.
 * formatedPrice renders price scaled down by a thousand.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppClient.Models
{
    public class CategoryServicePrice : INotifyPropertyChanged
    {
        public string Id { get; set; }

        private string _serviceName { get; set; }
        public string ServiceName
        {
            get
            {
                return _serviceName;
            }
            set
            {
                _serviceName = value;
                OnPropertyChanged("ServiceName");
            }
        }
        public string categoryId { get; set; }

        public DateTime create_at { get; set; }
        public string currency { get; set; }
        public long price { get; set; }
        public long extraPrice { get; set; }
        /// <summary>
        /// Computed on each read and never announced, so a price change after binding shows only
        /// when the view reads it again. extraPrice is not part of this string.
        /// </summary>
        public string formatedPrice
        {
            get
            {
                // Divides as decimal to keep fractions. A price of 12500 gives 12.5, shown as
                // "$12.500". A price of 500 gives "$.500" because # drops a leading zero. The
                // decimal separator follows the current culture.
                return "$" + String.Format("{0:#.000}", Convert.ToDecimal(price) / 1000);
            }
        }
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
                OnPropertyChanged("selected");
            }
        }

        public string descriptionService { get; set; }

        private bool _radioSelected { get; set; }
        public bool RadioSelected
        {
            get { return _radioSelected; }
            set
            {
                _radioSelected = value;
                OnPropertyChanged("RadioSelected");
                OnPropertyChanged("RadioImageSource");
            }
        }

        public string RadioImageSource
        {
            get
            {
                if (RadioSelected)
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
