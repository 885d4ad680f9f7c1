using Xamarin.Forms;

namespace AppClient.Pages.Subs
{
    /// <summary>
    /// A row of the main page's menu: a MainPageMenuItem's icon and
    /// title on its background colour.
    /// </summary>
    public class MasterMenuItem : ViewCell
    {
        public MasterMenuItem()
        {
            Image icon = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, "Icon");
            Label title = new Label { FontSize = 16, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, "Title");
            StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 10), Spacing = 12, Children = { icon, title } };
            row.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            View = row;
        }
    }
}
