/*
 * Shows a carousel of face pages and reports which face image the user taps. The first
 * PositionSelected event builds one shared tap recognizer and attaches it to each Image in the
 * first Grid of each StackLayout page, so taps do nothing before that. A tap raises OnSelectFace
 * with the image Source as a string.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarouselView.FormsPlugin.Abstractions;

namespace AppClient.Views.Dialogue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaceLayoutItem : StackLayout
    {
        /// <summary>
        /// Shared by all face images; stays null until the first position selection.
        /// </summary>
        private TapGestureRecognizer tapGestureRecognizer = null;
        public event SelectFaceHandler OnSelectFace;

        public FaceLayoutItem()
        {
            InitializeComponent();
            this.carousel.PositionSelected += Carousel_PositionSelected;
        }

        void Carousel_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            // Wiring runs once; later position changes skip it.
            if(tapGestureRecognizer == null)
            {
                this.tapGestureRecognizer = new TapGestureRecognizer();
                this.tapGestureRecognizer.NumberOfTapsRequired = 1;
                this.tapGestureRecognizer.Tapped += Element_Tapped;
                // 动态增加按键的手势触发处理
                foreach (View view in this.carousel.ItemsSource)
                {
                    StackLayout slFace = view as StackLayout;
                    // Non-StackLayout or empty pages and non-Image children are skipped.
                    if (slFace == null || slFace.Children.Count == 0) continue;
                    Grid face = slFace.Children[0] as Grid;
                    if (face == null || face.Children.Count == 0) continue;
                    foreach (View element in face.Children)
                    {
                        Image button = element as Image;
                        if (button == null) continue;
                        button.GestureRecognizers.Add(tapGestureRecognizer);
                    }
                }
            }
        }

        protected void Element_Tapped(object sender, EventArgs e)
        {
            Image button = sender as Image;
            if (button == null) return;
            // Without subscribers the tap is ignored.
            if (this.OnSelectFace != null) {
                this.OnSelectFace(button.Source.ToString());
            }
        }
    }
}
