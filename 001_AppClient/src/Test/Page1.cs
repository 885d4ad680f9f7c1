using Xamarin.Forms;

namespace AppClient.Test
{
    /// <summary>
    /// The page that MasterDetailPage1's first menu row opens.
    /// </summary>
    public class Page1 : ContentPage
    {
        public Page1()
        {
            Content = new Label { Text = "Page1" };
        }
    }
}
