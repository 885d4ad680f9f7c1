using System;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using AppClient.Code;

namespace AppClient.Droid
{
    /// <summary>
    /// Reports keyboard show or hide to subscribers on every global layout pass of the activity's
    /// window.
    /// </summary>
    class GlobalLayoutListener
: Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        public event OnKeyboardDisplayHandler OnKeyboardDisplay;

        private Activity _activity;
        private InputMethodManager _inputManager;


        private void ObtainInputManager()
        {
            _inputManager =
            (InputMethodManager)_activity.GetSystemService(Android.Content.Context.InputMethodService);
        }

        private int mGlobalLayoutHeight = -1;

        public GlobalLayoutListener(MainActivity activity)
        {
            _activity = activity;
            ObtainInputManager();
        }

        // Mark: OnGlobalLayout - Entrance
        public void OnGlobalLayout()
        {
            //Lets make sure we handle the event if we happend to unzombie
            if (_inputManager.Handle == IntPtr.Zero)
            {
                ObtainInputManager();
            }

            // The event is raised on every layout pass, so subscribers can receive the same show
            // or hide value many times in a row.
            if (OnKeyboardDisplay != null)
            {
                if (this.isSoftShowing())
                {
                    OnKeyboardDisplay(VirtualKeyboardType.show);
                }
                else
                {
                    OnKeyboardDisplay(VirtualKeyboardType.hide);
                }
            }
        }

        //判断软键盘是否已经显示出来
        private bool isSoftShowing()
        {
            //获取当前屏幕的真实高度
            int screenHeight = this._activity.Window.DecorView.Height;

            //获取当前界面可视部分
            Android.Graphics.Rect rect = new Android.Graphics.Rect();
            // Fills rect with the part of the window not covered by system decorations or the soft
            // keyboard.
            this._activity.Window.DecorView.GetWindowVisibleDisplayFrame(rect);

            //获取屏幕的高度
            int hiddenHeight = screenHeight - rect.Bottom;

            // A gap of more than a quarter of the screen is the soft keyboard; a smaller one is an
            // on-screen navigation bar.
            if (hiddenHeight > screenHeight / 4)
                return true;
            else
                return false;

        }


    }
}
