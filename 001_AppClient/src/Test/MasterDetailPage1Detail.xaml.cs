/*
 * Loads the carousel page defined in the matching XAML; it adds no code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Test
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MasterDetailPage1Detail : CarouselPage
	{
		public MasterDetailPage1Detail ()
		{
			InitializeComponent ();
		}
	}
}
