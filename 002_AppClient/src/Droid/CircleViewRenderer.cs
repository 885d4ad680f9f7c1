/*
 * Android renderer that clips a CircleView's box to a rounded rectangle. OnElementChanged converts
 * the element's CornerRadius from dp to pixels. OnSizeChanged builds the clip path from the view's
 * size and that radius, and Draw clips the canvas to the path before the base drawing runs.
 */
using AppClient.Controls.Badge;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Graphics;
using Android.Util;

namespace AppClient.Droid
{
    public class CircleViewRenderer : BoxRenderer
    {
        private float _cornerRadius;
        private RectF _bounds;
        private Path _path;

        public static void Initialize() { }

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);

            if(this.Element == null)
                return;

            var circleView = (CircleView)this.Element;
            // For example, a CornerRadius of 10 on a screen with density 2 gives 20 pixels.
            _cornerRadius = TypedValue.ApplyDimension(ComplexUnitType.Dip, (float)circleView.CornerRadius, Context.Resources.DisplayMetrics);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            if (w != oldw || h != oldh) {
                _bounds = new RectF(0.0f, 0.0f, (float)w, (float)h);
            }

            // The path is rebuilt on every size change; when the size is unchanged, the previous
            // _bounds is reused.
            _path = new Path();
            _path.Reset();
            _path.AddRoundRect(_bounds, _cornerRadius, _cornerRadius, Android.Graphics.Path.Direction.Cw);
            _path.Close();
        }

        public override void Draw(Canvas canvas)
        {
            canvas.Save();
            canvas.ClipPath(_path);
            base.Draw(canvas);
            canvas.Restore();
        }
    }
}
