using System;
using AppClient.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    /// <summary>
    /// Rates the washer of a finished order: the star count goes through RatingConverterBehavior,
    /// which hands it to the view model ("StarRateConverter"); Enviar posts it with the comment.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualificationPage : PopupPage
    {
        int _stars;
        public int Stars { get { return _stars; } set { _stars = value; OnPropertyChanged(); } }

        public QualificationPage()
        {
            BindingContext = new QualificationPageViewModel();
            InitializeComponent();
        }

        void Star_Clicked(object sender, EventArgs e)
        {
            Stars = int.Parse(((Button)sender).Text);
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
