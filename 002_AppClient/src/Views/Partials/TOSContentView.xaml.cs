/*
 * Code-behind for a Xamarin.Forms view whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace AppClient.Views.Partials
{
    public partial class TOSContentView : ContentView
    {
        public TOSContentView()
        {
            // Loads the paired XAML markup into this view.
            InitializeComponent();
        }
    }
}
