/*
 * Shows the help screen; its code-behind only loads the layout defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }
    }
}
