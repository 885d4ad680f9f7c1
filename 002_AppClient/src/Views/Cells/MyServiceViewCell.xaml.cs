/*
 * List cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyServiceViewCell : ViewCell
    {
        public MyServiceViewCell()
        {
            // Builds the XAML-declared child views before any use.
            InitializeComponent();
        }
    }
}
