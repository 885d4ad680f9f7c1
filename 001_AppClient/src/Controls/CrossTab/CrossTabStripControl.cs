using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace AppClient.Controls.CrossTab
{
    /// <summary>
    /// One tab of a CrossTabStripControl: its title in the strip and the view it shows.
    /// </summary>
    public class TabItem
    {
        public string Title { get; set; }
        public View View { get; set; }
    }

    /// <summary>
    /// A strip of tab titles over the view of the chosen tab: a
    /// tap on a title shows that tab's view; the chosen title is marked by the indicator colour.
    /// </summary>
    public class CrossTabStripControl : ContentView
    {
        readonly StackLayout strip = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly Grid body = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
        int selected;

        public Color TabBackColor { get => strip.BackgroundColor; set => strip.BackgroundColor = value; }
        public Color TabIndicatorColor { get; set; } = Color.White;
        public ObservableCollection<TabItem> Children { get; } = new ObservableCollection<TabItem>();

        public CrossTabStripControl()
        {
            Content = new StackLayout { Spacing = 0, Children = { strip, body } };
            Children.CollectionChanged += (s, e) => Build();
        }

        void Build()
        {
            strip.Children.Clear();
            body.Children.Clear();
            foreach (var tab in Children)
            {
                var title = new Label { Text = tab.Title, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, Padding = 10 };
                var tap = new TapGestureRecognizer();
                int index = strip.Children.Count;
                tap.Tapped += (s, e) => Select(index);
                title.GestureRecognizers.Add(tap);
                strip.Children.Add(title);
                if (tab.View != null) body.Children.Add(tab.View);
            }
            Select(selected < Children.Count ? selected : 0);
        }

        void Select(int index)
        {
            selected = index;
            for (int i = 0; i < Children.Count; i++)
            {
                ((Label)strip.Children[i]).TextColor = i == index ? TabIndicatorColor : Color.FromHex("#BBDEFB");
                if (Children[i].View != null) Children[i].View.IsVisible = i == index;
            }
        }
    }
}
