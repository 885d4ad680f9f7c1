using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Visitors
{
    /// <summary>
    /// A row of the waiting list: name, last message and time,
    /// unread count and avatar of a VisitorItem.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitItem : ViewCell
    {
        public WaitItem()
        {
            InitializeComponent();
        }
    }
}
