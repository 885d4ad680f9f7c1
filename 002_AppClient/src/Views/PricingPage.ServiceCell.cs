/*
 * Builds, in code rather than XAML, the list cell that shows one pricing service: its name, an
 * approximate time range, a formatted price, an info icon and a bottom divider. CreateServiceCell
 * lays these out in a grid and binds the changing parts to the cell's binding context, while
 * CreateSecondaryLabel gives the fixed captions and the bound time values one shared grey style.
 * Each call returns a new cell, so no view is shared between rows.
 */
using AppClient.ViewModels;
using AppClient.ViewModels.PricingModels;
using FFImageLoading.Svg.Forms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricingPage : ContentPage
    {
        // SecondaryTextColor and PriceColor are declared once, in PricingPage.PricingTemplate.cs.
        private static readonly Color DividerColor = Color.FromHex("#E8E8E8");

        /// <summary>
        /// Bindings stay empty until a binding context is set; ServiceName, time_min, time_max and
        /// formatedPrice must match property names on that context, or those labels stay blank.
        /// </summary>
        private static ViewCell CreateServiceCell()
        {
            var grid = new Grid { Margin = new Thickness(0, 5) };
            // Three fixed 20-unit rows hold name, time and price; the last Auto row sizes itself
            // to the one-unit divider.
            grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star widths 70 and 30 split the width proportionally, so a 300-wide cell gives
            // columns of 210 and 90.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black,
                FontSize = 14
            };
            nameLabel.SetBinding(Label.TextProperty, "ServiceName");
            grid.Children.Add(nameLabel, 0, 0);

            var timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            // Five labels with zero spacing read as one line, so time_min 10 and time_max 20 show
            // "Tiempo aprox: 10 - 20 Min.".
            timeLayout.Children.Add(CreateSecondaryLabel("Tiempo aprox: "));
            var minTimeLabel = CreateSecondaryLabel(null);
            minTimeLabel.SetBinding(Label.TextProperty, "time_min");
            timeLayout.Children.Add(minTimeLabel);
            timeLayout.Children.Add(CreateSecondaryLabel(" - "));
            var maxTimeLabel = CreateSecondaryLabel(null);
            maxTimeLabel.SetBinding(Label.TextProperty, "time_max");
            timeLayout.Children.Add(maxTimeLabel);
            timeLayout.Children.Add(CreateSecondaryLabel(" Min."));
            grid.Children.Add(timeLayout, 0, 1);

            var priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            priceLayout.Children.Add(CreateSecondaryLabel("Valor: "));
            var priceLabel = new Label
            {
                TextColor = PriceColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = (string)Application.Current.Resources["MediumFont"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center
            };
            priceLabel.SetBinding(Label.TextProperty, "formatedPrice");
            priceLayout.Children.Add(priceLabel);
            grid.Children.Add(priceLayout, 0, 2);

            var infoImage = new SvgCachedImage
            {
                Scale = 1.3,
                Source = ImageSource.FromFile("info.svg"),
                BackgroundColor = Color.Transparent
            };
            grid.Children.Add(infoImage, 1, 1);

            var divider = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = DividerColor
            };
            // Column range 0 to 2 and row range 3 to 4 are end-exclusive, so the divider spans
            // both columns in the last row only.
            grid.Children.Add(divider, 0, 2, 3, 4);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Null text leaves Text unset so a binding added afterwards supplies it.
        /// </summary>
        private static Label CreateSecondaryLabel(string text)
        {
            var label = new Label
            {
                TextColor = SecondaryTextColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            if (text != null)
            {
                label.Text = text;
            }
            return label;
        }
    }
}
