/*
 * Builds the row template for a list of wash services. Each cell lays out a bound service name, a
 * minimum-to-maximum time range, a formatted price and a radio image in a two-column grid, and
 * ends with a separator line. Tapping the radio area sends the row's item to a command taken from
 * rootPage's binding context, so selection is handled outside the cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using System.Timers;
using FFImageLoading.Svg.Forms;

namespace AppClient.Views
{		    
	public partial class WashRequestPage : ContentPage
	{
		private ViewCell CreateServiceCell ()
		{
			var grid = new Grid { Margin = new Thickness (0, 5) };
			// Fixed row heights are 20 for the name and times, 30 for the price and radio, and 1
			// for the separator. The two columns split the width 70:30.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (30) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (70, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30, GridUnitType.Star) });

			var nameLabel = new Label {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = Color.Black
			};
			nameLabel.SetBinding (Label.TextProperty, "ServiceName");
			grid.Children.Add (nameLabel, 0, 0);

			var hiddenClock = new Image {
				Source = "tiempo",
				Margin = new Thickness (0, 0, 20, 0),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Scale = 3,
				IsVisible = false
			};
			// Added without a row or column, so it sits in row 0, column 0 beside the name and
			// starts hidden.
			grid.Children.Add (hiddenClock);

			var timeLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness (10, 0, 0, 0),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			timeLayout.Children.Add (new Image {
				Source = "tiempo",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Scale = 0.7,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Aspect = Aspect.AspectFit,
				IsVisible = true
			});
			var minLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
			minLabel.SetBinding (Label.TextProperty, "time_min");
			timeLayout.Children.Add (minLabel);
			// With time_min 10 and time_max 20, the row reads 10' - 20'.
			timeLayout.Children.Add (new Label { Text = "' - ", VerticalTextAlignment = TextAlignment.Center });
			var maxLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
			maxLabel.SetBinding (Label.TextProperty, "time_max");
			timeLayout.Children.Add (maxLabel);
			timeLayout.Children.Add (new Label { Text = "'", VerticalTextAlignment = TextAlignment.Center });
			grid.Children.Add (timeLayout, 1, 0);

			var priceLabel = new Label {
				TextColor = Color.FromHex ("#78849E"),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			priceLabel.SetBinding (Label.TextProperty, "formatedPrice");
			grid.Children.Add (priceLabel, 0, 1);

			var selectLayout = new StackLayout {
				Margin = new Thickness (0),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Padding = new Thickness (0)
			};
			var tap = new TapGestureRecognizer ();
			// The cell's binding context is the service item, so the command path is resolved
			// against rootPage instead. The "." binding on the next line passes the whole item as
			// the command parameter.
			tap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.ServiceStateChangedCommand", source: rootPage));
			tap.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
			selectLayout.GestureRecognizers.Add (tap);
			var radio = new SvgCachedImage { WidthRequest = 25 };
			radio.SetBinding (SvgCachedImage.SourceProperty, "RadioImageSource");
			selectLayout.Children.Add (radio);
			grid.Children.Add (selectLayout, 1, 1);

			var separator = new BoxView {
				HeightRequest = 1,
				BackgroundColor = Color.FromHex ("#CBCBCB")
			};
			// Spans both columns so the 1-unit line runs the full width of the row.
			Grid.SetRow (separator, 2);
			Grid.SetColumn (separator, 0);
			Grid.SetColumnSpan (separator, 2);
			grid.Children.Add (separator);

			return new ViewCell { View = grid };
		}
	}
}
