using Xamarin.Forms;

namespace AppClient.Controls.ListViewDivider
{
    /// <summary>
    /// The list of the main page's menu: a ListView whose platform
    /// renderer drew the dividers; here it is the plain ListView.
    /// </summary>
    public class ListviewDivider : ListView
    {
    }
}
