using Xamarin.Forms;

namespace AppClient.Controls
{
    /// <summary>
    /// A Picker that also names the image (the drop-down arrow) its platform renderer draws beside
    /// the selected item.
    /// </summary>
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomPicker), string.Empty);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
