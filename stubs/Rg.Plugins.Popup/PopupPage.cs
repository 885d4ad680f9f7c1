// Stands in for Rg.Plugins.Popup's PopupPage: a ContentPage shown over the current page,
// with the bindable properties and the event that the apps' XAML sets.
using System;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));
        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        /// <summary>Raised when the user taps outside the popup's content.</summary>
        public event EventHandler BackgroundClicked;

        /// <summary>The back key closes a popup unless the page overrides this to return true.</summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>What the platform calls for a tap on the background (FormsHost: "tap background").</summary>
        public void SendBackgroundClick() => BackgroundClicked?.Invoke(this, EventArgs.Empty);
    }
}
