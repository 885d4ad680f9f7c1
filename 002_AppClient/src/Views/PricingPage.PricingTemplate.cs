/*
 * Builds the row cell for a pricing list in code rather than XAML, as a four-row, two-column grid.
 * LoadPricingTemplate creates a new cell on each call. The left column holds the service name, an
 * approximate time range and the price, each bound to properties of the row's data item. An info
 * icon sits on the right, and a thin separator spans both columns. The shared static colors give
 * every row the same styling.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
	public partial class PricingPage : ContentPage
	{
		static readonly Color SecondaryTextColor = Color.FromHex ("#78849E");
		static readonly Color PriceColor = Color.FromHex ("#95D600");
		static readonly Color SeparatorColor = Color.FromHex ("#E8E8E8");

		ViewCell LoadPricingTemplate ()
		{
			var grid = new Grid {
				Margin = new Thickness (0, 5)
			};
			// There are three fixed 20-unit rows for name, time and price; the fourth Auto row
			// shrinks to the separator's 1-unit height request.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// The star widths split the row 70:30, so a 300-unit-wide cell gives 210 and 90.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (70, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30, GridUnitType.Star) });

			var serviceName = new Label {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Color.Black,
				FontSize = 14
			};
			// Binding paths resolve against the cell's BindingContext, the list item; a property
			// the item lacks leaves the label blank instead of throwing.
			serviceName.SetBinding (Label.TextProperty, "ServiceName");
			Grid.SetRow (serviceName, 0);
			Grid.SetColumn (serviceName, 0);
			grid.Children.Add (serviceName);

			var timeLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			Grid.SetRow (timeLayout, 1);
			Grid.SetColumn (timeLayout, 0);

			timeLayout.Children.Add (new Label {
				TextColor = SecondaryTextColor,
				Text = "Tiempo aprox: ",
				VerticalTextAlignment = TextAlignment.Center
			});

			var timeMin = new Label {
				TextColor = SecondaryTextColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			// The bound minimum and maximum sit between fixed labels, so the row reads "Tiempo
			// aprox: min - max Min."
			timeMin.SetBinding (Label.TextProperty, "time_min");
			timeLayout.Children.Add (timeMin);

			timeLayout.Children.Add (new Label {
				TextColor = SecondaryTextColor,
				Text = " - ",
				VerticalTextAlignment = TextAlignment.Center
			});

			var timeMax = new Label {
				TextColor = SecondaryTextColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			timeMax.SetBinding (Label.TextProperty, "time_max");
			timeLayout.Children.Add (timeMax);

			timeLayout.Children.Add (new Label {
				TextColor = SecondaryTextColor,
				Text = " Min.",
				VerticalTextAlignment = TextAlignment.Center
			});
			grid.Children.Add (timeLayout);

			var priceLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			Grid.SetRow (priceLayout, 2);
			Grid.SetColumn (priceLayout, 0);

			priceLayout.Children.Add (new Label {
				TextColor = SecondaryTextColor,
				Text = "Valor: ",
				VerticalTextAlignment = TextAlignment.Center
			});

			object mediumFont;
			// The page's own dictionary takes precedence, with the application dictionary as
			// fallback. If neither holds the key, the application indexer throws, and the cast
			// requires a string value.
			if (Resources == null || !Resources.TryGetValue ("MediumFont", out mediumFont))
				mediumFont = Application.Current.Resources ["MediumFont"];

			var price = new Label {
				TextColor = PriceColor,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontFamily = (string) mediumFont,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				VerticalTextAlignment = TextAlignment.Center
			};
			price.SetBinding (Label.TextProperty, "formatedPrice");
			priceLayout.Children.Add (price);
			grid.Children.Add (priceLayout);

			// The converter turns the file name into an ImageSource the same way a XAML attribute
			// would.
			var infoImage = new SvgCachedImage {
				Scale = 1.3,
				Source = (ImageSource) new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("info.svg"),
				BackgroundColor = Color.Transparent
			};
			// The icon occupies only the right cell of the time row.
			Grid.SetRow (infoImage, 1);
			Grid.SetColumn (infoImage, 1);
			grid.Children.Add (infoImage);

			var separator = new BoxView {
				HeightRequest = 1,
				BackgroundColor = SeparatorColor
			};
			Grid.SetRow (separator, 3);
			Grid.SetColumn (separator, 0);
			// Spanning both columns makes the separator run the full row width.
			Grid.SetColumnSpan (separator, 2);
			grid.Children.Add (separator);

			return new ViewCell { View = grid };
		}
	}
}
