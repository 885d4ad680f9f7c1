using AppClient.Code;
using AppClient.Code.Models;
using AppClient.Core;
using AppClient.Mediators;
using AppClient.Services;
using AppClient.Views.Component;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DialoguePage : ContentPage
    {
	}
}
