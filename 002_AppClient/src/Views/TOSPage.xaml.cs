/*
 * Code-behind for a XAML-compiled page that builds its markup and keeps iOS content inside the
 * safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TOSPage : ContentPage
    {
        public TOSPage()
        {
            InitializeComponent();
            // Insets content away from the notch and status bar on iOS.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}
