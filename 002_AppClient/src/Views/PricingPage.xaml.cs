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
            BindingContext = new ViewModels.PricePageViewModel();
        }

        /// <summary>
        /// Builds the pricing view tree; the three service lists bind AServiceList, BServiceList,
        /// CServiceList from BindingContext.
        /// </summary>
        private void InitializeComponent() {
            var __nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, __nameScope);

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
            var __resources0 = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
            __resources0.Add(labelStyle);

            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(5.0) });
            frameStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            __resources0.Add(frameStyle);

            var MediumFont = new OnPlatform<string>();
            MediumFont.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "Roboto-Medium.ttf#Roboto-Medium" });
            MediumFont.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Roboto-Medium" });
            __resources0.Add("MediumFont", MediumFont);

            var NormalFont = new OnPlatform<string>();
            NormalFont.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "Roboto-Regular.ttf#Roboto-Regular" });
            NormalFont.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Roboto-Regular" });
            __resources0.Add("NormalFont", NormalFont);

            Title = "Precios";
            BackgroundColor = new Color(0.9529411792755127, 0.9529411792755127, 0.9529411792755127, 1);
            Resources = __resources0;

            var contentStackView = new StackLayout();

            // Payment methods header
            var frame = new Frame {
                BackgroundColor = new Color(0.8941176533699036, 0.8941176533699036, 0.8941176533699036, 1),
                HasShadow = false,
                Padding = new Thickness(15.0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var ic_servipag = new Image {
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("dolar"),
                Margin = new Thickness(15.0, 0),
                WidthRequest = 10.0,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFill
            };
            stackLayout.Children.Add(ic_servipag);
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
            var StackLayout4 = new StackLayout { Margin = new Thickness(10.0, 0) };

            // Payment method logos
            var contentImagesContainerView1 = new Grid { Padding = new Thickness(10.0) };
            contentImagesContainerView1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentImagesContainerView1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentImagesContainerView1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var stackFrame1 = new Frame {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(20.0),
                CornerRadius = 10f,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stackFrame1.SetValue(Grid.RowProperty, 0);
            stackFrame1.SetValue(Grid.ColumnProperty, 0);
            var col_1 = new SvgCachedImage {
                HeightRequest = 60.0,
                WidthRequest = 60.0,
                Aspect = Aspect.AspectFit
            };
            col_1.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("webpay.svg"));
            stackFrame1.Content = col_1;
            contentImagesContainerView1.Children.Add(stackFrame1);

            var stackFrame2 = new Frame {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(20.0),
                CornerRadius = 10f,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stackFrame2.SetValue(Grid.RowProperty, 0);
            stackFrame2.SetValue(Grid.ColumnProperty, 1);
            var col2 = new SvgCachedImage {
                HeightRequest = 60.0,
                Aspect = Aspect.AspectFit
            };
            col2.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("servipag"));
            stackFrame2.Content = col2;
            contentImagesContainerView1.Children.Add(stackFrame2);
            StackLayout4.Children.Add(contentImagesContainerView1);

            // Category A
            var stackFrame = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 10f,
                BackgroundColor = Color.White
            };
            var contentView1 = new StackLayout { Padding = new Thickness(10.0) };
            var stackContainer1 = new StackLayout { Orientation = StackOrientation.Horizontal };
            var labelLeftItem1 = new Label {
                Text = "Categoría A:",
                WidthRequest = 80.0,
                TextColor = Color.Black,
                FontSize = 14.0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stackContainer1.Children.Add(labelLeftItem1);
            var labelItem2 = new Label {
                Text = "City Car - Sedán - Coupé - Hatchback",
                Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12.0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = subtitleColor
            };
            stackContainer1.Children.Add(labelItem2);
            contentView1.Children.Add(stackContainer1);
            var categoryAImages = CategoryImagesGrid(4);
            categoryAImages.Children.Add(CategoryImage("a1", 0));
            categoryAImages.Children.Add(CategoryImage("a2", 1));
            categoryAImages.Children.Add(CategoryImage("a3", 2));
            categoryAImages.Children.Add(CategoryImage("a4_svg.svg", 3));
            contentView1.Children.Add(categoryAImages);
            stackFrame.Content = contentView1;
            StackLayout4.Children.Add(stackFrame);

            var Frame5 = new Frame {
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
            var ServiceListTemplate = new DataTemplate(LoadDataTemplate);
            AServiceListView_ref.ItemTemplate = ServiceListTemplate;
            Frame5.Content = AServiceListView_ref;
            StackLayout4.Children.Add(Frame5);

            // Category B
            var Frame = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                HasShadow = false
            };
            var StackLayout1 = new StackLayout { Padding = new Thickness(10.0) };
            var StackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var Label1 = new Label {
                Text = "Categoría B:",
                WidthRequest = 80.0,
                TextColor = Color.Black,
                FontSize = 14.0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            StackLayout.Children.Add(Label1);
            var Label4 = new Label {
                Text = "Suvs - Stations - Camionetas 1 cabina - Jeep",
                Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12.0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = subtitleColor
            };
            StackLayout.Children.Add(Label4);
            StackLayout1.Children.Add(StackLayout);
            var Grid1 = CategoryImagesGrid(4);
            Grid1.Children.Add(CategoryImage("b1_svg.svg", 0));
            Grid1.Children.Add(CategoryImage("b2_svg.svg", 1));
            Grid1.Children.Add(CategoryImage("b3_svg.svg", 2));
            Grid1.Children.Add(CategoryImage("b4_svg.svg", 3));
            StackLayout1.Children.Add(Grid1);
            Frame.Content = StackLayout1;
            StackLayout4.Children.Add(Frame);

            var Frame2 = new Frame {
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
            var DataTemplate = new DataTemplate(LoadDataTemplate);
            BServiceListView_ref.ItemTemplate = DataTemplate;
            Frame2.Content = BServiceListView_ref;
            StackLayout4.Children.Add(Frame2);

            // Category C
            var Frame1 = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10f,
                BackgroundColor = Color.White,
                HasShadow = false
            };
            var StackLayout3 = new StackLayout { Padding = new Thickness(10.0) };
            var StackLayout2 = new StackLayout { Orientation = StackOrientation.Horizontal };
            var Label2 = new Label {
                Text = "Categoría C:",
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 100.0,
                FontSize = 14.0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = subtitleColor,
                VerticalTextAlignment = TextAlignment.Start
            };
            StackLayout2.Children.Add(Label2);
            var Label5 = new Label {
                Text = "Camioneta doble cabina / Van / Todo terreno (2 y 3 corridas)",
                Margin = new Thickness(10.0, 0.0, 0.0, 0.0),
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12.0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            StackLayout2.Children.Add(Label5);
            StackLayout3.Children.Add(StackLayout2);
            var Grid2 = CategoryImagesGrid(3);
            Grid2.Children.Add(CategoryImage("c1_svg.svg", 0));
            Grid2.Children.Add(CategoryImage("c2_svg.svg", 1));
            Grid2.Children.Add(CategoryImage("c3_svg.svg", 2));
            StackLayout3.Children.Add(Grid2);
            Frame1.Content = StackLayout3;
            StackLayout4.Children.Add(Frame1);

            var Frame3 = new Frame {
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
            var DataTemplate1 = new DataTemplate(LoadDataTemplate);
            CServiceListView_ref.ItemTemplate = DataTemplate1;
            Frame3.Content = CServiceListView_ref;
            StackLayout4.Children.Add(Frame3);

            scrollView.Content = StackLayout4;
            contentStackView.Children.Add(scrollView);
            Content = contentStackView;

            // Named elements
            __nameScope.RegisterName("rootPage", this);
            if (StyleId == null)
                StyleId = "rootPage";
            __nameScope.RegisterName("AServiceListView", AServiceListView_ref);
            if (AServiceListView_ref.StyleId == null)
                AServiceListView_ref.StyleId = "AServiceListView";
            __nameScope.RegisterName("BServiceListView", BServiceListView_ref);
            if (BServiceListView_ref.StyleId == null)
                BServiceListView_ref.StyleId = "BServiceListView";
            __nameScope.RegisterName("CServiceListView", CServiceListView_ref);
            if (CServiceListView_ref.StyleId == null)
                CServiceListView_ref.StyleId = "CServiceListView";
            rootPage = this;
            AServiceListView = AServiceListView_ref;
            BServiceListView = BServiceListView_ref;
            CServiceListView = CServiceListView_ref;
        }
    }
}
