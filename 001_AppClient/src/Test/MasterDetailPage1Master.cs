using Xamarin.Forms;

namespace AppClient.Test
{
    /// <summary>
    /// MasterDetailPage1's menu page: the public ListView of
    /// MasterDetailPage1MenuItem rows that MasterDetailPage1 listens to.
    /// </summary>
    public class MasterDetailPage1Master : ContentPage
    {
        public ListView ListView;

        public MasterDetailPage1Master()
        {
            // A master page must have a title.
            Title = "菜单";
            ListView = new ListView
            {
                ItemsSource = new[]
                {
                    new MasterDetailPage1MenuItem { Id = 1, Title = "Page1" },
                    new MasterDetailPage1MenuItem { Id = 2, Title = "Detail", TargetType = typeof(MasterDetailPage1Detail) },
                },
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, "Title");
                    return cell;
                })
            };
            Content = ListView;
        }
    }
}
