/*
 * Builds the pricing page in code: payment logos, then three vehicle-category cards, each followed
 * by a list bound to a view-model collection.
 */
using System.Collections.Generic;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppClient.Views {
    public partial class PricingPage : ContentPage {
        private ContentPage rootPage;
        private ListView AServiceListView, BServiceListView, CServiceListView;

        public PricingPage() {
            InitializeComponent();
            // Supplies AServiceList, BServiceList and CServiceList, which the three lists bind as
            // their items.
            BindingContext = new ViewModels.PricePageViewModel();
        }

        private void InitializeComponent() {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            var subtitleColor = new Color(0.47058823704719543, 0.5176470875740051, 0.6196078658103943, 1);

            SvgCachedImage CategoryImage(string source, int column) {
                var image = new SvgCachedImage();
                image.SetValue(Grid.RowProperty, 0);
                image.SetValue(Grid.ColumnProperty, column);
                image.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source));
                image.HeightRequest = 20.0;
                image.Aspect = Aspect.AspectFit;
                return image;
            }

            Grid CategoryImagesGrid(int columns) {
                var grid = new Grid { Margin = new Thickness(10.0) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (int i = 0; i < columns; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                return grid;
            }

            // Resources
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
            resources.Add(labelStyle);

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(5.0) });
            frameStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            resources.Add(frameStyle);

            var MediumFont = new OnPlatform<string>();
            MediumFont.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "Roboto-Medium.ttf#Roboto-Medium" });
            MediumFont.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Roboto-Medium" });
            resources.Add("MediumFont", MediumFont);

            var NormalFont = new OnPlatform<string>();
            NormalFont.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "Roboto-Regular.ttf#Roboto-Regular" });
            NormalFont.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Roboto-Regular" });
            resources.Add("NormalFont", NormalFont);

            Title = "Precios";
            BackgroundColor = new Color(0.9529411792755127, 0.9529411792755127, 0.9529411792755127, 1);
            Resources = resources;

            var contentStackView = new StackLayout();

            // Payment methods header
            var frame = new Frame {
                BackgroundColor = new Color(0.8941176533699036, 0.8941176533699036, 0.8941176533699036, 1),
                HasShadow = false,
                Padding = new Thickness(15.0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var dollarIcon = new Image {
                Source = "dolar",
                Margin = new Thickness(15.0, 0),
                WidthRequest = 10.0,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFill
            };
            stackLayout.Children.Add(dollarIcon);
            var label = new Label {
                Text = "Formas de Pago",
                FontSize = 14.0,
                TextColor = Color.Black
            };
            label.FontFamily = MediumFont;
            stackLayout.Children.Add(label);
            frame.Content = stackLayout;
            contentStackView.Children.Add(frame);

            var scrollView = new ScrollView { Margin = new Thickness(5.0) };
            var categoriesLayout = new StackLayout { Margin = new Thickness(10.0, 0) };

            // Payment method logos
            var paymentLogosGrid = new Grid { Padding = new Thickness(10.0) };
            paymentLogosGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            paymentLogosGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            paymentLogosGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var webpayFrame = new Frame {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(20.0),
                CornerRadius = 10f,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            webpayFrame.SetValue(Grid.RowProperty, 0);
            webpayFrame.SetValue(Grid.ColumnProperty, 0);
            var webpayLogo = new SvgCachedImage {
                HeightRequest = 60.0,
                WidthRequest = 60.0,
                Aspect = Aspect.AspectFit
            };
            webpayLogo.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("webpay.svg"));
            webpayFrame.Content = webpayLogo;
            paymentLogosGrid.Children.Add(webpayFrame);

            var servipagFrame = new Frame {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(20.0),
                CornerRadius = 10f,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            servipagFrame.SetValue(Grid.RowProperty, 0);
            servipagFrame.SetValue(Grid.ColumnProperty, 1);
            var servipagLogo = new SvgCachedImage {
                HeightRequest = 60.0,
                Aspect = Aspect.AspectFit
            };
            servipagLogo.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("servipag"));
            servipagFrame.Content = servipagLogo;
            paymentLogosGrid.Children.Add(servipagFrame);
            categoriesLayout.Children.Add(paymentLogosGrid);

            // Category A
            var categoryAFrame = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 10f,
                BackgroundColor = Color.White
            };
            var categoryALayout = new StackLayout { Padding = new Thickness(10.0) };
            var categoryAHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            var categoryATitle = new Label {
                Text = "Categoría A:",
                WidthRequest = 80.0,
                TextColor = Color.Black,
                FontSize = 14.0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            categoryAHeader.Children.Add(categoryATitle);
            var categoryADescription = new Label {
                Text = "City Car - Sedán - Coupé - Hatchback",
                Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12.0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = subtitleColor
            };
            categoryAHeader.Children.Add(categoryADescription);
            categoryALayout.Children.Add(categoryAHeader);
            var categoryAImages = CategoryImagesGrid(4);
            categoryAImages.Children.Add(CategoryImage("a1", 0));
            categoryAImages.Children.Add(CategoryImage("a2", 1));
            categoryAImages.Children.Add(CategoryImage("a3", 2));
            categoryAImages.Children.Add(CategoryImage("a4_svg.svg", 3));
            categoryALayout.Children.Add(categoryAImages);
            categoryAFrame.Content = categoryALayout;
            categoriesLayout.Children.Add(categoryAFrame);

            var categoryAListFrame = new Frame {
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                Margin = new Thickness(0.0, 10.0),
                Padding = new Thickness(10.0),
                HasShadow = false
            };
            var AServiceListView_ref = new ListView {
                SelectionMode = ListViewSelectionMode.None,
                Footer = "",
                HasUnevenRows = true,
                Margin = new Thickness(15.0, 0.0, 0.0, 0.0),
                HeightRequest = 270.0
            };
            AServiceListView_ref.SetBinding(ListView.ItemsSourceProperty, "AServiceList");
            AServiceListView_ref.SeparatorVisibility = SeparatorVisibility.None;
            AServiceListView_ref.IsRefreshing = false;
            AServiceListView_ref.ItemTemplate = new DataTemplate(LoadDataTemplate);
            categoryAListFrame.Content = AServiceListView_ref;
            categoriesLayout.Children.Add(categoryAListFrame);

            // Category B
            var categoryBFrame = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                HasShadow = false
            };
            var categoryBLayout = new StackLayout { Padding = new Thickness(10.0) };
            var categoryBHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            var categoryBTitle = new Label {
                Text = "Categoría B:",
                WidthRequest = 80.0,
                TextColor = Color.Black,
                FontSize = 14.0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            categoryBHeader.Children.Add(categoryBTitle);
            var categoryBDescription = new Label {
                Text = "Suvs - Stations - Camionetas 1 cabina - Jeep",
                Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12.0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = subtitleColor
            };
            categoryBHeader.Children.Add(categoryBDescription);
            categoryBLayout.Children.Add(categoryBHeader);
            var categoryBImages = CategoryImagesGrid(4);
            categoryBImages.Children.Add(CategoryImage("b1_svg.svg", 0));
            categoryBImages.Children.Add(CategoryImage("b2_svg.svg", 1));
            categoryBImages.Children.Add(CategoryImage("b3_svg.svg", 2));
            categoryBImages.Children.Add(CategoryImage("b4_svg.svg", 3));
            categoryBLayout.Children.Add(categoryBImages);
            categoryBFrame.Content = categoryBLayout;
            categoriesLayout.Children.Add(categoryBFrame);

            var categoryBListFrame = new Frame {
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                Margin = new Thickness(0.0, 10.0),
                Padding = new Thickness(10.0),
                HasShadow = false
            };
            var BServiceListView_ref = new ListView {
                SelectionMode = ListViewSelectionMode.None,
                Footer = "",
                HasUnevenRows = true,
                Margin = new Thickness(15.0, 0.0, 0.0, 0.0),
                HeightRequest = 270.0
            };
            BServiceListView_ref.SetBinding(ListView.ItemsSourceProperty, "BServiceList");
            BServiceListView_ref.SeparatorVisibility = SeparatorVisibility.None;
            BServiceListView_ref.IsRefreshing = false;
            BServiceListView_ref.ItemTemplate = new DataTemplate(LoadDataTemplate);
            categoryBListFrame.Content = BServiceListView_ref;
            categoriesLayout.Children.Add(categoryBListFrame);

            // Category C
            var categoryCFrame = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                HasShadow = false
            };
            var categoryCLayout = new StackLayout { Padding = new Thickness(10.0) };
            var categoryCHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            var categoryCTitle = new Label {
                Text = "Categoría C:",
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 100.0,
                FontSize = 14.0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = subtitleColor,
                VerticalTextAlignment = TextAlignment.Start
            };
            categoryCHeader.Children.Add(categoryCTitle);
            var categoryCDescription = new Label {
                Text = "Camioneta doble cabina / Van / Todo terreno (2 y 3 corridas)",
                Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12.0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            categoryCHeader.Children.Add(categoryCDescription);
            categoryCLayout.Children.Add(categoryCHeader);
            var categoryCImages = CategoryImagesGrid(3);
            categoryCImages.Children.Add(CategoryImage("c1_svg.svg", 0));
            categoryCImages.Children.Add(CategoryImage("c2_svg.svg", 1));
            categoryCImages.Children.Add(CategoryImage("c3_svg.svg", 2));
            categoryCLayout.Children.Add(categoryCImages);
            categoryCFrame.Content = categoryCLayout;
            categoriesLayout.Children.Add(categoryCFrame);

            var categoryCListFrame = new Frame {
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                Margin = new Thickness(0.0, 10.0),
                Padding = new Thickness(10.0),
                HasShadow = false
            };
            var CServiceListView_ref = new ListView {
                SelectionMode = ListViewSelectionMode.None,
                Footer = "",
                HasUnevenRows = true,
                Margin = new Thickness(15.0, 0.0, 0.0, 0.0),
                HeightRequest = 270.0
            };
            CServiceListView_ref.SetBinding(ListView.ItemsSourceProperty, "CServiceList");
            CServiceListView_ref.SeparatorVisibility = SeparatorVisibility.None;
            CServiceListView_ref.IsRefreshing = false;
            CServiceListView_ref.ItemTemplate = new DataTemplate(LoadDataTemplate);
            categoryCListFrame.Content = CServiceListView_ref;
            categoriesLayout.Children.Add(categoryCListFrame);

            scrollView.Content = categoriesLayout;
            contentStackView.Children.Add(scrollView);
            Content = contentStackView;

            // Named elements
            nameScope.RegisterName("rootPage", this);
            if (StyleId == null)
                StyleId = "rootPage";
            nameScope.RegisterName("AServiceListView", AServiceListView_ref);
            if (AServiceListView_ref.StyleId == null)
                AServiceListView_ref.StyleId = "AServiceListView";
            nameScope.RegisterName("BServiceListView", BServiceListView_ref);
            if (BServiceListView_ref.StyleId == null)
                BServiceListView_ref.StyleId = "BServiceListView";
            nameScope.RegisterName("CServiceListView", CServiceListView_ref);
            if (CServiceListView_ref.StyleId == null)
                CServiceListView_ref.StyleId = "CServiceListView";
            rootPage = this;
            AServiceListView = AServiceListView_ref;
            BServiceListView = BServiceListView_ref;
            CServiceListView = CServiceListView_ref;
        }
    }
}
