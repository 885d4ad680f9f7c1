/*
 * Code-behind for a tabbed page that only loads its compiled XAML layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyServicesPage : TabbedPage
    {
        public MyServicesPage()
        {
            InitializeComponent();
        }
    }
}
