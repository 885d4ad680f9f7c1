/*
 * Xamarin.Forms page whose content comes wholly from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HowWeWashPage : ContentPage
    {
        public HowWeWashPage()
        {
            // Builds the XAML-declared controls; the page is empty without this call.
            InitializeComponent();
        }
    }
}
