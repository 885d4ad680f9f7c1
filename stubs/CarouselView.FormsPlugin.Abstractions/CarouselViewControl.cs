// Stand-in for CarouselView.FormsPlugin (not served here): CarouselViewControl is a ContentView
// that shows the item at Position (items are Views, as the app gives them). There is no swipe
// renderer: setting Position turns the page. Like a shown carousel, it reports the selected
// position (PositionSelected) on the main thread after its items or position change.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : System.EventArgs
    {
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());

        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(CarouselViewControl), StackOrientation.Horizontal);

        public event System.EventHandler<PositionSelectedEventArgs> PositionSelected;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool ShowIndicators
        {
            get { return (bool)GetValue(ShowIndicatorsProperty); }
            set { SetValue(ShowIndicatorsProperty, value); }
        }

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        List<object> Items
        {
            get { return ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList(); }
        }

        void ShowCurrent()
        {
            List<object> items = Items;
            Content = Position >= 0 && Position < items.Count ? items[Position] as View : null;
            Device.BeginInvokeOnMainThread(() => PositionSelected?.Invoke(this, new PositionSelectedEventArgs()));
        }

        // The page indicator, drawn by FormsHost under the control.
        public IEnumerable<string> ScreenLines()
        {
            if (ShowIndicators)
                yield return "carousel page " + (Position + 1) + "/" + Items.Count;
        }
    }
}
