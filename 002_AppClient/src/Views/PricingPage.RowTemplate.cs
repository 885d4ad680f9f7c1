/*
 * Builds, in code, one list row for the pricing page as a ViewCell holding a two-column grid. The
 * left column stacks the bound service name, a time range line and a price line; the right column
 * holds an info icon, and a thin separator spans the bottom. Each label reads from the row item
 * through binding paths. The only interaction is the icon tap, which runs a command on the page's
 * own binding context and passes it the row item.
 */
using AppClient.Models;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricingPage : ContentPage
    {
        /// <summary>
        /// Each call builds a new, independent set of views, so every row gets its own labels,
        /// layouts and gesture recognizer rather than sharing instances.
        /// </summary>
        private object LoadDataTemplate()
        {
            var serviceNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black
            };
            // Grid placement is set here as attached properties, before the label joins the grid;
            // the grid reads them once the label is added as a child.
            serviceNameLabel.SetBinding(Label.TextProperty, "ServiceName");
            Grid.SetRow(serviceNameLabel, 0);
            Grid.SetColumn(serviceNameLabel, 0);

            var timeMinLabel = new Label
            {
                TextColor = Color.FromRgb(120, 132, 158),
                VerticalTextAlignment = TextAlignment.Center
            };
            // The minimum and maximum times are bound separately so the fixed text labels in
            // timeLayout can sit around them and form a single horizontal line.
            timeMinLabel.SetBinding(Label.TextProperty, "time_min");

            var timeMaxLabel = new Label
            {
                TextColor = Color.FromRgb(120, 132, 158),
                VerticalTextAlignment = TextAlignment.Center
            };
            timeMaxLabel.SetBinding(Label.TextProperty, "time_max");

            var timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    new Label
                    {
                        TextColor = Color.FromRgb(120, 132, 158),
                        Text = "Tiempo aprox: ",
                        VerticalTextAlignment = TextAlignment.Center
                    },
                    timeMinLabel,
                    new Label
                    {
                        TextColor = Color.FromRgb(120, 132, 158),
                        Text = " - ",
                        VerticalTextAlignment = TextAlignment.Center
                    },
                    timeMaxLabel,
                    new Label
                    {
                        TextColor = Color.FromRgb(120, 132, 158),
                        Text = " Min.",
                        VerticalTextAlignment = TextAlignment.Center
                    },
                }
            };
            Grid.SetRow(timeLayout, 1);
            Grid.SetColumn(timeLayout, 0);

            var priceLabel = new Label
            {
                TextColor = Color.FromRgba(149.0 / 255.0, 214.0 / 255.0, 0, 1),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = (string)Application.Current.Resources["MediumFont"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center
            };
            priceLabel.SetBinding(Label.TextProperty, "formatedPrice");

            var priceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    new Label
                    {
                        TextColor = Color.FromRgb(120, 132, 158),
                        Text = "Valor: ",
                        VerticalTextAlignment = TextAlignment.Center
                    },
                    priceLabel,
                }
            };
            Grid.SetRow(priceLayout, 2);
            Grid.SetColumn(priceLayout, 0);

            var infoTap = new TapGestureRecognizer();
            // The row's BindingContext is the list item, so the command is reached through
            // rootPage's BindingContext instead of the cell's.
            infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowModalCommand", source: rootPage));
            // The path "." binds to the tapped row's own BindingContext, so the command receives
            // the whole item and not one of its properties.
            infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var infoImage = new SvgCachedImage
            {
                Scale = 1.3,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("info.svg"),
                BackgroundColor = Color.Transparent,
            };
            infoImage.GestureRecognizers.Add(infoTap);
            Grid.SetRow(infoImage, 1);
            Grid.SetColumn(infoImage, 1);

            var separator = new BoxView
            {
                HeightRequest = 1.0,
                BackgroundColor = Color.FromRgb(232, 232, 232)
            };
            Grid.SetRow(separator, 3);
            Grid.SetColumn(separator, 0);
            // Spanning both columns lets the line run the full width of the row, beneath both the
            // text column and the icon column.
            Grid.SetColumnSpan(separator, 2);

            // The three 20-unit rows hold the name, time and price lines, and the Auto row sizes
            // to the 1-unit separator. The 70:30 star widths split the space left to right; for
            // example, a 300-unit-wide row gives 210 units for the text and 90 units for the icon.
            return new ViewCell
            {
                View = new Grid
                {
                    Margin = new Thickness(0, 5),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = new GridLength(20) },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                    },
                    Children =
                    {
                        serviceNameLabel,
                        timeLayout,
                        priceLayout,
                        infoImage,
                        separator,
                    }
                }
            };
        }
    }

}
