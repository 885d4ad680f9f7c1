/*
 * Holds one menu entry's display data. Of all its properties, only BackgroundColor raises
 * PropertyChanged, so bound views refresh only for that property. SetColors switches the color
 * between gray and transparent according to selection.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace AppClient.Pages
{
    public class MainPageMenuItem : System.ComponentModel.INotifyPropertyChanged
    {
        public MainPageMenuItem()
        {
        }

        public int Id { get; set; }
        public string Title { get; set; }

        public string Icon { get; set; }
        public Type TargetType { get; set; }

        public bool ShowSeparatorAfter { get; set; }
        private Color _backgroundColor;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
                // The check covers the case where no binding has subscribed yet.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("BackgroundColor"));
                }
            }
        }
        /// <summary>
        /// Setting BackgroundColor through the property, not the field, makes each call notify
        /// bound views.
        /// </summary>
        public void SetColors(bool isSelected)
        {
            if (isSelected)
            {
                BackgroundColor = Color.Gray;
            }
            else
            {
                BackgroundColor = Color.Transparent;
            }  
        }
    }
}
