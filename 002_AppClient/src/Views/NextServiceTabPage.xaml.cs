/*
 * Compiled XAML tab page whose bindings resolve against its own MyServicesViewModel.
 */
using AppClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NextServiceTabPage : ContentPage
    {
        public NextServiceTabPage()
        {
            InitializeComponent();

            // Created per page instance, so separate pages never share view-model state.
            BindingContext = new MyServicesViewModel();
        }
    }
}
