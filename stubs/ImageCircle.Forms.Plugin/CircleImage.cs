// Stand-in for ImageCircle.Forms.Plugin (not served here): CircleImage is a plain Image that
// keeps the circle settings the XAML gives it; with no renderer nothing is clipped.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(int), typeof(CircleImage), 0);

        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CircleImage), Color.Transparent);

        public int BorderThickness
        {
            get { return (int)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }
    }
}
