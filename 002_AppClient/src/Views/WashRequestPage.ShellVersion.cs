/*
 * Builds the wash-request screen in code and drives booking a wash from it. InitializeComponent
 * assembles the layout, keeps references to the controls that handlers change later, and binds the
 * rest to the WashRequestViewModel that the constructor installs as BindingContext. Tapping the
 * request frame runs TapGestureRecognizer_Schedule, which refreshes the shared _calendlyHours
 * list. It then hands off to ScheduleWashService for validation, the server request, a
 * confirmation dialog and navigation. PanelServiceProgressing shows or hides the discount
 * countdown and resizes the grid while a wash is in progress, and the list handlers keep the
 * chosen service flagged and size the list to match.
 */
using Acr.UserDialogs;
using AppClient.Chat;
using AppClient.Class;
using AppClient.Converters;
using AppClient.Interfaces;
using AppClient.Models.Chat;
using AppClient.Models.Commands;
using AppClient.Models.Locations;
using AppClient.Models.SessionApp;
using AppClient.Models.WashResquest;
using AppClient.ViewModels;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;
using Stormlion.PhotoBrowser;
using Syncfusion.SfComboBox.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class WashRequestPage : ContentPage
    {
        /// <summary>
        /// Available hours for the day in _Date. TapGestureRecognizer_Schedule refills it on every
        /// tap, ScheduleWashService fetches it only while it is still null, and booking uses the
        /// first entry flagged IsSelected.
        /// </summary>
        private List<CalendlyHourNow> _calendlyHours;

        private WashRequestPage rootPage;
        /// <summary>
        /// Container for the collapse arrow. Its visibility is the toggle state that
        /// PanelServiceProgressing reads, with hidden meaning collapsed.
        /// </summary>
        private StackLayout arrowbtn;
        private ImageButton downarrow;
        private StackLayout DiscountLayout;
        /// <summary>
        /// Countdown labels. They show the fixed text set in InitializeComponent until
        /// PanelServiceProgressing expands the panel and writes the remaining time.
        /// </summary>
        private Label remainday;
        private Label remainhour;
        private Label remainmin;
        private Label selectcar;
        private ListView ServiceListView;
        /// <summary>
        /// Grid around the request button. PanelServiceProgressing resizes its rows and adds
        /// columns to it.
        /// </summary>
        private Grid rootGrid;
        private Frame ScheduleService;

        public WashRequestPage()
        {
            // The controls must exist before ServiceListView's selection is cleared below, and
            // their bindings resolve once the view model is assigned.
            InitializeComponent();

            CarServicekey.Key = "carService";

            ServiceListView.SelectedItem = null;

            WashRequestViewModel washModel = new WashRequestViewModel();

            washModel.IsBusy = false;

            // Every binding path set in InitializeComponent resolves against this view model. The
            // handlers below cast BindingContext back to WashRequestViewModel, so it must stay
            // that type.
            this.BindingContext = washModel;
        }

        /// <summary>
        /// Builds the whole visual tree by hand: a greeting, a hidden collapse arrow, then a
        /// five-row grid. That grid holds the in-progress banner, the upcoming-services banner, the
        /// hidden discount countdown, the address, car and service pickers, and the request button.
        /// Controls that handlers change are kept in fields, and the rest only bind to view-model
        /// properties such as IsInWashingProcess, IsNotEmpty and IsBusy.
        /// </summary>
        private void InitializeComponent()
        {
            rootPage = this;

            var brandGreen = Color.FromRgb(149, 214, 0);
            var timeUnitColor = Color.FromRgb(209, 209, 209);
            var microSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

            Title = "Solicitar Lavado";
            BackgroundColor = Color.FromRgb(243, 243, 243);
            Padding = new Thickness(10);

            Resources.Add("BoolToYesNoConverter", new BoolToYesNoConverter());
            Resources.Add("carServiceKey", new SfRadioGroupKey());

            var mainLayout = new StackLayout
            {
                Margin = new Thickness(10, 0)
            };

            var greetingLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 10, 0, 0)
            };
            greetingLayout.Children.Add(new Label
            {
                Text = "¡Hola ",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = "Roboto-Thin.ttf#Roboto-Thin",
                HorizontalTextAlignment = TextAlignment.Center
            });
            var washerNameGreeting = new Label
            {
                FontSize = 16,
                FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            washerNameGreeting.SetBinding(Label.TextProperty, "nowWashername");
            greetingLayout.Children.Add(washerNameGreeting);
            greetingLayout.Children.Add(new Label
            {
                Text = "!",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
                Margin = new Thickness(-5, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            });
            mainLayout.Children.Add(greetingLayout);

            arrowbtn = new StackLayout
            {
                IsVisible = false
            };
            downarrow = new ImageButton
            {
                Source = "downarrow",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White,
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(0, 0, 20, 0),
                Scale = 0.7,
                Aspect = Aspect.AspectFill
            };
            downarrow.Clicked += btn_collapse;
            arrowbtn.Children.Add(downarrow);
            mainLayout.Children.Add(arrowbtn);

            var contentGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var progressLayout = new StackLayout();
            Grid.SetRow(progressLayout, 0);
            progressLayout.SetBinding(VisualElement.IsVisibleProperty, "IsInWashingProcess");
            var progressFrame = new Frame
            {
                CornerRadius = 10,
                Margin = new Thickness(5),
                HasShadow = false,
                BackgroundColor = brandGreen,
                Padding = new Thickness(10),
                IsClippedToBounds = true
            };
            var progressTap = new TapGestureRecognizer();
            progressTap.Tapped += Handle_Tapped;
            progressFrame.GestureRecognizers.Add(progressTap);
            var progressRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            progressRow.Children.Add(new Frame
            {
                HeightRequest = 20,
                WidthRequest = 20,
                CornerRadius = 10,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.White,
                HasShadow = false,
                Content = new Label
                {
                    Text = "1",
                    FontSize = microSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            });
            var washerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            var washerNameLabel = new Label
            {
                FontFamily = "Roboto-Regular.ttf#Roboto-Regular",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            washerNameLabel.SetBinding(Label.TextProperty, "WasherFullName");
            washerLayout.Children.Add(washerNameLabel);
            var washingProcessLabel = new Label();
            washingProcessLabel.SetBinding(Label.TextProperty, "WashingProcess");
            washerLayout.Children.Add(washingProcessLabel);
            progressRow.Children.Add(washerLayout);
            progressRow.Children.Add(new SvgCachedImage
            {
                Source = "right_arrow.svg",
                WidthRequest = 10,
                HeightRequest = 10,
                Margin = new Thickness(3),
                HorizontalOptions = LayoutOptions.EndAndExpand
            });
            progressFrame.Content = progressRow;
            progressLayout.Children.Add(progressFrame);
            contentGrid.Children.Add(progressLayout);

            var upcomingLayout = new StackLayout();
            Grid.SetRow(upcomingLayout, 1);
            upcomingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotEmpty");
            var upcomingFrame = new Frame
            {
                CornerRadius = 10,
                Margin = new Thickness(5),
                HasShadow = false,
                BackgroundColor = brandGreen,
                Padding = new Thickness(10),
                IsClippedToBounds = true
            };
            var upcomingTap = new TapGestureRecognizer();
            upcomingTap.Tapped += GoToMyServices;
            upcomingFrame.GestureRecognizers.Add(upcomingTap);
            var upcomingRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            upcomingRow.Children.Add(new Frame
            {
                HeightRequest = 20,
                WidthRequest = 20,
                CornerRadius = 10,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.White,
                HasShadow = false,
                Content = new Label
                {
                    Text = "1",
                    FontSize = microSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            });
            upcomingRow.Children.Add(new Label
            {
                Text = "Próximos servicios"
            });
            upcomingRow.Children.Add(new SvgCachedImage
            {
                Source = "right_arrow.svg",
                WidthRequest = 10,
                HeightRequest = 10,
                Margin = new Thickness(3),
                HorizontalOptions = LayoutOptions.EndAndExpand
            });
            upcomingFrame.Content = upcomingRow;
            upcomingLayout.Children.Add(upcomingFrame);
            contentGrid.Children.Add(upcomingLayout);

            DiscountLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Spacing = 20,
                Margin = new Thickness(0, 0, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(DiscountLayout, 2);
            var discountGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            discountGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            discountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            discountGrid.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                Source = "ic_ribbon",
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = new Thickness(20, 0, 0, 0)
            }, 0, 0);
            discountGrid.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 12, 0, 0),
                Text = "20%",
                FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            }, 0, 0);
            discountGrid.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 25, 0, 0),
                Text = "DSCTO",
                FontSize = microSize
            }, 0, 0);
            discountGrid.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = "Válido por:",
                FontFamily = "Roboto-Thin.ttf#Roboto-Thin",
                TextColor = Color.Black,
                FontSize = 18
            }, 1, 0);

            var countdownFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Padding = new Thickness(5),
                HeightRequest = 35,
                WidthRequest = 130,
                CornerRadius = 5
            };
            var countdownGrid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            countdownGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            countdownGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            countdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
            countdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            countdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
            countdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            countdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });

            remainday = new Label
            {
                Text = "02",
                FontSize = 20,
                FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            countdownGrid.Children.Add(remainday, 0, 0);

            var daySeparator = new Label
            {
                FontSize = 20,
                Text = ":",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRowSpan(daySeparator, 2);
            countdownGrid.Children.Add(daySeparator, 1, 0);

            remainhour = new Label
            {
                Text = "22",
                FontSize = 20,
                FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            countdownGrid.Children.Add(remainhour, 2, 0);

            var hourSeparator = new Label
            {
                FontSize = 20,
                Text = ":",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRowSpan(hourSeparator, 2);
            countdownGrid.Children.Add(hourSeparator, 3, 0);

            remainmin = new Label
            {
                Text = "58",
                FontSize = 20,
                FontFamily = "Roboto-Medium.ttf#Roboto-Medium",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            countdownGrid.Children.Add(remainmin, 4, 0);

            countdownGrid.Children.Add(new Label
            {
                Text = "días",
                FontSize = 10,
                TextColor = timeUnitColor,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            }, 0, 1);
            countdownGrid.Children.Add(new Label
            {
                Text = "horas",
                FontSize = 10,
                TextColor = timeUnitColor,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            }, 2, 1);
            countdownGrid.Children.Add(new Label
            {
                Text = "min",
                FontSize = 10,
                TextColor = timeUnitColor,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            }, 4, 1);

            countdownFrame.Content = countdownGrid;
            discountGrid.Children.Add(countdownFrame, 2, 0);
            DiscountLayout.Children.Add(discountGrid);
            contentGrid.Children.Add(DiscountLayout);

            var selectionLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(selectionLayout, 3);

            var addressFrame = new Frame
            {
                CornerRadius = 10,
                BorderColor = Color.LightGray,
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Margin = new Thickness(5),
                IsClippedToBounds = true
            };
            var addressTap = new TapGestureRecognizer();
            addressTap.Tapped += btn_SelectAddress;
            addressFrame.GestureRecognizers.Add(addressTap);
            var addressGrid = new Grid();
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            var addressIconLayout = new StackLayout
            {
                Margin = new Thickness(5, 8, 0, 0)
            };
            addressIconLayout.Children.Add(new Image
            {
                Source = "direction",
                HeightRequest = 15,
                Scale = 1.2,
                Aspect = Aspect.AspectFit
            });
            addressGrid.Children.Add(addressIconLayout, 0, 0);
            var addressNameLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            var addressNameLabel = new Label();
            addressNameLabel.SetBinding(Label.TextProperty, "SelectedAddressName");
            addressNameLayout.Children.Add(addressNameLabel);
            addressGrid.Children.Add(addressNameLayout, 1, 0);
            var addressArrowLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            addressArrowLayout.Children.Add(new Image
            {
                Source = "downarrow",
                HeightRequest = 10,
                WidthRequest = 16,
                Scale = 1.5
            });
            addressGrid.Children.Add(addressArrowLayout, 2, 0);
            addressFrame.Content = addressGrid;
            selectionLayout.Children.Add(addressFrame);

            var carFrame = new Frame
            {
                CornerRadius = 10,
                BorderColor = Color.LightGray,
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                Margin = new Thickness(5, 0, 5, 5),
                IsClippedToBounds = true
            };
            var carTap = new TapGestureRecognizer();
            carTap.Tapped += btn_SelectCar;
            carFrame.GestureRecognizers.Add(carTap);
            var carGrid = new Grid();
            carGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            carGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            carGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            carGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            var carIconLayout = new StackLayout
            {
                Margin = new Thickness(5, 8, 0, 0)
            };
            carIconLayout.Children.Add(new Image
            {
                Source = "mycar",
                HeightRequest = 15,
                Scale = 1.2,
                Aspect = Aspect.AspectFit
            });
            carGrid.Children.Add(carIconLayout, 0, 0);
            var carNameLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            selectcar = new Label();
            selectcar.SetBinding(Label.TextProperty, "SelectedCarName");
            carNameLayout.Children.Add(selectcar);
            carGrid.Children.Add(carNameLayout, 1, 0);
            var carArrowLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            carArrowLayout.Children.Add(new Image
            {
                Source = "downarrow",
                HeightRequest = 10,
                WidthRequest = 16,
                Scale = 1.5
            });
            carGrid.Children.Add(carArrowLayout, 2, 0);
            carFrame.Content = carGrid;
            selectionLayout.Children.Add(carFrame);

            var busyIndicator = new ActivityIndicator
            {
                Opacity = 0.7,
                Color = brandGreen
            };
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.OneWay);
            selectionLayout.Children.Add(busyIndicator);

            selectionLayout.Children.Add(new Label
            {
                Text = "Seleccionar Servicio:",
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(15, 10, 15, 10)
            });

            ServiceListView = new ListView
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                Margin = new Thickness(15, 0, 10, 0),
                Footer = "",
                HeightRequest = 150,
                IsRefreshing = false,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(LoadServiceItemTemplate)
            };
            ServiceListView.SetBinding(ListView.ItemsSourceProperty, "ServiceList");
            ServiceListView.ItemSelected += OnItemSelected;
            selectionLayout.Children.Add(ServiceListView);
            contentGrid.Children.Add(selectionLayout);

            var scheduleLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 15
            };
            Grid.SetRow(scheduleLayout, 4);
            rootGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // PanelServiceProgressing resizes rows 0, 2 and 3.
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ScheduleService = new Frame
            {
                CornerRadius = 10,
                BorderColor = Color.FromRgb(234, 234, 234),
                BackgroundColor = brandGreen,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumnSpan(ScheduleService, 2);
            var scheduleTap = new TapGestureRecognizer();
            scheduleTap.Tapped += TapGestureRecognizer_Schedule;
            ScheduleService.GestureRecognizers.Add(scheduleTap);
            var scheduleContent = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            scheduleContent.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "ic_solicitar_image",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            });
            scheduleContent.Children.Add(new Label
            {
                Text = "Solicitar Lavado",
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End
            });
            ScheduleService.Content = scheduleContent;
            rootGrid.Children.Add(ScheduleService, 0, 0);
            scheduleLayout.Children.Add(rootGrid);
            contentGrid.Children.Add(scheduleLayout);

            mainLayout.Children.Add(contentGrid);

            Content = new ScrollView
            {
                Content = mainLayout
            };
        }

        /// <summary>
        /// Validates the form and books the wash. Checks run in order: address, car, service key,
        /// then a selected hour. Each failure shows an alert, clears IsBusy and returns, so the
        /// spinner is switched off on every exit.
        /// </summary>
        private async void ScheduleWashService(object sender, EventArgs e)
        {

            WashRequestViewModel washModel = BindingContext as WashRequestViewModel;

            washModel.IsBusy = true;
            WashRequestModel washModel2 = new WashRequestModel();
            if (String.IsNullOrEmpty(washModel.SelectedAddressName))
            {
                await DisplayAlert("Ooops!", "No tienes una dirección seleccionada, por favor selecciona una dirección para continuar", "Ok");
                washModel.IsBusy = false;
                return;

            }

            if (String.IsNullOrEmpty(washModel.SelectedCarName))
            {
                await DisplayAlert("Ooops!", "No tienes un vehículo seleccionado, por favor selecciona un vehículo para continuar", "Ok");
                washModel.IsBusy = false;
                return;

            }
            if (ServiceListView.SelectedItem != null)
            {
                // The selected item is unboxed as an int service key. With no selection the key
                // stays at its default 0, which the next check rejects.
                washModel2.SelectedCarServiceKey = (int)ServiceListView.SelectedItem;
            }

            if (washModel2.SelectedCarServiceKey == 0)
            {
                await DisplayAlert("Ooops!", "Por favor selecciona un servicio", "Ok");
                washModel.IsBusy = false;
                return;

            }

            // Hours are fetched only when no earlier tap has filled the cache, and a null reply is
            // treated as a service failure.
            if (_calendlyHours == null)
            {
                var responseHours = await _WashRequestService.getAvailableHours(CrossSettings.Current.GetValueOrDefault("UserId", ""), _Date.Date.ToString("yyyy-MM-dd"));
                if(responseHours == null)
                {
                    await DisplayAlert("Ooops!", "Sucedió un error al momento de solicitar un lavado, por favor intenta más tarde", "Ok");
                    washModel.IsBusy = false;
                    return;
                }

                _calendlyHours = responseHours.Hours;
            }

            // If several hours are flagged, the earliest in list order wins.
            var selCalendlyHour = _calendlyHours.FirstOrDefault(x => x.IsSelected);

            if (selCalendlyHour == null)
            {
                await DisplayAlert("Ooops!", "Por favor selecciona una hora", "Ok");
                washModel.IsBusy = false;
                return;

            }

            IWashResquestService _client = new WashRequestService();


            try
            {
                washModel.IsBusy = true;               
                WashRequestModel washModelRequest = new WashRequestModel();
                washModelRequest.AddressUID = washModel.SelectedAddressUID;
                washModelRequest.SelectedCarServiceKey = (int)ServiceListView.SelectedItem;
                // The wash date comes from the first of _Date's selected dates, formatted
                // yyyy-MM-dd, while the hour lookup above uses _Date.Date.
                washModelRequest.WashDate = _Date.SelectedDates.First().ToString("yyyy-MM-dd");
                washModelRequest.WashTime = selCalendlyHour.Hour;                

                var response = await _client.WashRequest(washModelRequest);

                // The server answers with either a booking proposal or an ErrorResponse. A
                // proposal must still be confirmed by the user before WashRequestConfirmation is
                // called with it.
                if(response is WashResquestServiceResponse)
                {
                    var service = response as WashResquestServiceResponse;

                    // SelectedDate must be yyyy-MM-dd and SelectedTime a 24-hour HH:mm. The
                    // message shows the time in 12-hour form, so 14:30 becomes 02:30 PM under an
                    // English culture; month names and AM/PM text follow the current culture.
                    DateTime dateTime = DateTime.ParseExact(service.SelectedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    DateTime dateTime2 = DateTime.ParseExact(service.SelectedTime, "HH:mm", CultureInfo.InvariantCulture);
                    ConfirmConfig confirmConfig = new ConfirmConfig
                    {
                        Title = "Antes de continuar",
                        Message = $"¿Estás seguro de agendar el {dateTime.ToString("dd 'de' MMMM 'del' yyyy")} a las {dateTime2.ToString("hh:mm tt")}?",
                        OkText = "Si, Agendar",
                        CancelText = "Cancelar",
                    };


                    var confirm = await UserDialogs.Instance.ConfirmAsync(confirmConfig);

                    if (confirm)
                    {
                        // Any ErrorResponse from the confirmation gets the wash-in-progress alert,
                        // whatever its code.
                        var responseService = await _client.WashRequestConfirmation(service);

                        if(responseService is ErrorResponse)
                        {
                            await DisplayAlert("Ooops!", "Aún no puedes solicitar un lavado, tienes un lavado en curso", "Ok");
                            washModel.IsBusy = false;
                            return;
                        }                        

                        await DisplayAlert("Gracias!", "Tu lavado queda agendado para la hora y fecha seleccionada", "Ok");

                        // Navigation to the absolute services route happens before IsBusy is
                        // cleared.
                        await Shell.Current.GoToAsync($"//main/washServices");

                        washModel.IsBusy = false;
                    }
                    else
                    {
                        washModel.IsBusy = false;
                    }
                    // Both the confirm and cancel branches return here, so a proposal never
                    // reaches the error handling below.
                    return;
                }
                // Per the alert texts, code 100 means the weekly wash limit was reached and 200
                // means a wash is already in progress. Any other code or reply type falls through
                // to the generic error.
                if (response is ErrorResponse)
                {
                    var respError = (ErrorResponse)response;
                    if(respError.ErrorCode == 100)
                    {
                        await DisplayAlert("Ooops!", "Has excedido el máximo de lavados por semana", "Ok");
                        washModel.IsBusy = false;
                        return;
                    }

                    if(respError.ErrorCode == 200)
                    {
                        await DisplayAlert("Ooops!", "Aún no puedes solicitar un lavado, tienes un lavado en curso", "Ok");
                        washModel.IsBusy = false;
                        return;
                    }                    
                }

                await DisplayAlert("Ooops!", "Sucedió un error al momento de solicitar un lavado, por favor intenta más tarde", "Ok");
                washModel.IsBusy = false;
                return;

            }
            catch (ApiException ex)
            {
                // Only ApiException is handled here: the user sees the generic failure and the
                // spinner is cleared.
                await DisplayAlert("Ooops!", "Sucedió un error al momento de solicitar un lavado, por favor intenta más tarde", "Ok");
                washModel.IsBusy = false;
                return;
            }
        }

        public async void OnClose(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Loads frequency, discount and in-progress state for the stored UserId. It copies each
        /// field of the DiscountService reply onto the bound view model, so the banner, washer name
        /// and countdown source update through bindings.
        /// </summary>
        async void OnStarted(object sender, EventArgs e)
        {
           

            WashRequestViewModel viewModelWash = (WashRequestViewModel)this.BindingContext;

            IWashResquestService _client = new WashRequestService();
            try
            {
                var responseDiscount = await _client.GetFrequency(CrossSettings.Current.GetValueOrDefault("UserId", ""));            

                if (responseDiscount is ErrorResponse)
                {
                    await DisplayAlert("Ooops!", "Sucedió un error al momento de cargar tu frecuencia de lavado, por favor intenta más tarde", "Ok");
                    viewModelWash.IsBusy = false;
                    return;

                }

                // Any reply that is not an ErrorResponse is cast directly to DiscountService.
                var discountService = (DiscountService)responseDiscount;
                viewModelWash.ID = discountService.ID;
                viewModelWash.DiscountRate = discountService.DiscountRate;
                viewModelWash.IsInWashingProcess = discountService.IsInWashingProcess;
                viewModelWash.NumberOfWashesPerWeek = discountService.NumberOfWashesPerWeek;
                viewModelWash.PersonalDiscountRate = discountService.PersonalDiscountRate;
                viewModelWash.UserUID = discountService.UserUID;
                viewModelWash.WashingProcess = discountService.WashingProcess;
                viewModelWash.WashingProcessRaw = discountService.WashingProcessRaw;
                viewModelWash.WashingProcessStage = discountService.WashingProcessStage;
                viewModelWash.WasherFullName = discountService.WasherFullName;
                viewModelWash.WasherPicture = discountService.WasherPicture;
                viewModelWash.WasherUID = discountService.WasherUID;

                // This reassigns the same instance that BindingContext already holds.
                this.BindingContext = viewModelWash;

                viewModelWash.IsBusy = false;

            }
            catch (ApiException ex)
            {
                await DisplayAlert("Ooops!", "Sucedió un error al momento de cargar tu frecuencia de lavado, por favor intenta más tarde", "Ok");
                viewModelWash.IsBusy = false;
                return;
            }

        }

        public async void OnTapped(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//main/washServices");
        }

        /// <summary>
        /// Handler for the request button. A missing address, car or service each raises its own
        /// alert but does not stop the flow; ScheduleWashService repeats those checks and stops at
        /// the first failure.
        /// </summary>
        public async void TapGestureRecognizer_Schedule(object sender, EventArgs e)
        {
            try
            {
                WashRequestViewModel washModel = BindingContext as WashRequestViewModel;

                if (String.IsNullOrEmpty(washModel.SelectedAddressName))
                {
                    await DisplayAlert("Ooops!", "No tienes una dirección seleccionada, por favor selecciona una dirección para continuar", "Ok");                   

                }

                if (String.IsNullOrEmpty(washModel.SelectedCarName))
                {
                    await DisplayAlert("Ooops!", "No tienes un vehículo seleccionado, por favor selecciona un vehículo para continuar", "Ok");                   

                }

                if (ServiceListView.SelectedItem == null)
                {
                    await DisplayAlert("Ooops!", "Por favor selecciona un servicio", "Ok");                    

                }

             
                // Hours for _Date are always refetched here, so ScheduleWashService later finds
                // _calendlyHours filled and skips its own fetch.
                var _CalendlyHours = await _WashRequestService.getAvailableHours(CrossSettings.Current.GetValueOrDefault("UserId", ""), _Date.Date.ToString("yyyy-MM-dd"));
                if (_CalendlyHours == null)
                {
                    await DisplayAlert("Ooops!", "Sucedió un error al momento de solicitar un lavado, por favor intenta más tarde", "Ok");
                    washModel.IsBusy = false;
                    return;
                }

                _calendlyHours = _CalendlyHours.Hours;

                if (_calendlyHours.Where(x => x.IsSelected).FirstOrDefault() == null)
                {
                    await DisplayAlert("Ooops!", "No has seleccionado un horario", "Ok");
                    washModel.IsBusy = false;
                    return;
                }
                else
                {
                    // Called without await. From here on, ScheduleWashService handles IsBusy and
                    // its own alerts.
                    ScheduleWashService(sender, e);
                }
            }
            catch (Exception ex)
            {

            }
        }

        public async void GoToMyServices(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//main/myServices");
        }

        /// <summary>
        /// The arrow button and the in-progress banner toggle the same panel.
        /// </summary>
        public async void btn_collapse(object sender, EventArgs e)
        {
            PanelServiceProgressing();
        }

        public void Handle_Tapped(object sender, EventArgs e)
        {
            PanelServiceProgressing();
        }

        /// <summary>
        /// Does nothing unless the view model reports a wash in progress. The visibility of
        /// arrowbtn holds the state: when it is hidden the panel is collapsed, so the next call
        /// expands it.
        /// </summary>
        public void PanelServiceProgressing()
        {
            WashRequestViewModel viewModelWash = (WashRequestViewModel)this.BindingContext;

            if (viewModelWash.IsInWashingProcess)
            {
                if (arrowbtn.IsVisible == false)
                {

                    arrowbtn.IsVisible = true;

                    // The parts of UntilEnd are zero-padded to two digits, so 2 days, 5 hours and
                    // 7 minutes show as 02, 05 and 07.
                    remainday.Text = String.Format("{0:00}", viewModelWash.WashingProcess.UntilEnd.Days == 1 ? 1 : viewModelWash.WashingProcess.UntilEnd.Days);
                    remainhour.Text = String.Format("{0:00}", viewModelWash.WashingProcess.UntilEnd.Hours);
                    remainmin.Text = String.Format("{0:00}", viewModelWash.WashingProcess.UntilEnd.Minutes);

                    // Each expand adds one more column whose width is bound to
                    // ColumnDefinitionVal1, and the collapse branch removes none.
                    ColumnDefinition revealer = new ColumnDefinition();

                    revealer.BindingContext = BindingContext;

                    revealer.SetBinding(ColumnDefinition.WidthProperty, "ColumnDefinitionVal1");

                    rootGrid.ColumnDefinitions.Add(revealer);

                    // While expanded, rows 2 and 3 grow to 40 and 160 device-independent units.
                    rootGrid.RowDefinitions[2].Height = 40;

                    rootGrid.RowDefinitions[3].Height = 160;

                    DiscountLayout.IsVisible = true;

                    // The arrow button inside arrowbtn is hidden while its container is shown, and
                    // the collapse branch reverses both.
                    downarrow.IsVisible = false;

                    selectcar.SetValue(Label.TextProperty, viewModelWash.SelectedCarName);

                    // WasherPicture must be an absolute URI string, because the Uri constructor
                    // throws otherwise.
                    var uri = new Uri(viewModelWash.WasherPicture);

                    var source = new UriImageSource
                    {
                        Uri = uri,
                        CacheValidity = new TimeSpan(5, 0, 0, 0),
                        CachingEnabled = true
                    };
                }
                else
                {

                    // Collapse sets rows 0 and 2 to 40 and leaves row 3 at the height the expand
                    // branch gave it.
                    arrowbtn.IsVisible = false;

                    rootGrid.RowDefinitions[0].Height = 40;
                    rootGrid.RowDefinitions[2].Height = 40;

                    DiscountLayout.IsVisible = false;

                    downarrow.IsVisible = true;

                    selectcar.SetValue(Label.TextProperty, viewModelWash.SelectedCarName);

                    var uri = new Uri(viewModelWash.WasherPicture);

                    var source = new UriImageSource
                    {
                        Uri = uri,
                        CacheValidity = new TimeSpan(5, 0, 0, 0),
                        CachingEnabled = true
                    };
                }

            }

        }

        public async void btn_SelectAddress(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//main/serchAddress");
        }

        public async void btn_SelectCar(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//main/addCar");
        }

        /// <summary>
        /// Flags every item whose WashType matches the tapped button's item and clears all the
        /// others. The sender must be a Button whose BindingContext is a ServiceItemModel.
        /// </summary>
        public async void OnServiceItem(object sender, EventArgs e)
        {
            var SelectedServiceItem = (ServiceItemModel)((Button)sender).BindingContext;

            var ServiceList = BindingContext as WashRequestViewModel;

            foreach (ServiceItemModel item in ServiceList.ServiceList)
            {
                item.IsSelected = false;

                if (SelectedServiceItem.WashType == item.WashType)
                {
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Keeps IsSelected true only on the item the list reports as selected.
        /// </summary>
        public void OnItemSelected(Object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem != null)
            {
                foreach (ServiceItemModel item in ServiceListView.ItemsSource)
                {
                    item.IsSelected = false;

                    if ((ServiceItemModel)args.SelectedItem == item)
                    {
                        item.IsSelected = true;
                    }
                }
            }

            // Gives the selected row 150 units and each other row 70, so four items with one
            // selected total 150 + 3 × 70 = 360. This also runs when the selection is cleared,
            // using the flags already set, so ItemsSource must be set.
            ServiceListView.HeightRequest = ServiceListView.ItemsSource.Cast<ServiceItemModel>().Sum(x => x.IsSelected ? 150 : 70);
        }
    }
}
