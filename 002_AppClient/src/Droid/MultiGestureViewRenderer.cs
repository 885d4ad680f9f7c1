/*
 * Android renderer for MultiGestureView. It backs the element with a plain native View and
 * forwards taps and long presses to the element's TappedHandler and LongPressedHandler. The
 * assembly attribute registers it with Xamarin.Forms, and Preserve keeps its members from being
 * removed by the linker.
 */
using System.Runtime;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

using AppClient.Controls.GestureView;


using XFrame = Xamarin.Forms.Frame;

[assembly: ExportRenderer(typeof(AppClient.Controls.GestureView.MultiGestureView), typeof(AppClient.Droid.MultiGestureViewRenderer))]
namespace AppClient.Droid
{
    [Preserve(AllMembers = true)]
    public class MultiGestureViewRenderer : ViewRenderer<MultiGestureView, View>
    {
        /// <summary>
        /// The element that the handlers forward to. It keeps the last non-null element, so it is
        /// not cleared when the element is removed.
        /// </summary>
        MultiGestureView _view;

        public MultiGestureViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<MultiGestureView> e)
        {
            base.OnElementChanged(e);

            var newControl = Control == null;
            if (newControl)
            {
                SetNativeControl(new View(Android.App.Application.Context));
            }

            if (e.NewElement != null)
            {
                _view = e.NewElement;
            }

            // The handlers go on the control once, when it is made; a later element change only
            // sets _view, which they read.
            if (!newControl)
                return;

            // Clickable and LongClickable make the bare View report taps and long presses;
            // SoundEffectsEnabled lets the system play its click sound.
            Control.SoundEffectsEnabled = true;

            Control.LongClickable = true;
            Control.LongClick += (s, ea) => {

                if (_view != null)
                {
                    // The handlers receive the native View as sender, together with the Android
                    // event args.
                    _view.LongPressedHandler?.Invoke(s, ea);
                }

            };

            Control.Clickable = true;
            Control.Click += (s, ea) => {

                if (_view != null)
                {
                    _view.TappedHandler?.Invoke(s, ea);
                }

            };

        }

    }
}
