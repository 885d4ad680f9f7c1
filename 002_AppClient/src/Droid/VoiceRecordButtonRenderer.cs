/*
 * Turns a press-and-hold on a VoiceRecordButton into two commands. Finger down runs StartCommand,
 * and lifting the finger or a cancelled gesture runs EndCommand, each with an empty string
 * argument.
 */
using System;

using Android.Views;

using Xamarin.Forms.Platform.Android;

using AppClient.Controls.VoiceRecord;

namespace AppClient.Droid
{
    public class VoiceRecordButtonRenderer : ButtonRenderer ,View.IOnTouchListener
    {
        VoiceRecordButton view;
        public bool OnTouch(View v, MotionEvent e)
        {
            switch(e.Action)
            {
                case MotionEventActions.Down:
                    this.view?.StartCommand?.Execute("");
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    this.view?.EndCommand?.Execute("");
                    break;
            }


            // Returning true consumes every touch, so the base button's own click handling never
            // sees it.
            return true;
        }


        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // The listener is set again on every element change. If the element is not a
            // VoiceRecordButton, view stays null and touches do nothing.
            this.Control.SetOnTouchListener(this);

            if (e.NewElement != null)
                view = e.NewElement as VoiceRecordButton;

        }
    }
}
