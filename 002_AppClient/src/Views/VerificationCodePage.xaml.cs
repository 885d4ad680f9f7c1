/*
 * Runs a six-box verification-code entry, moving keyboard focus between the boxes one to six as
 * the user types or deletes. A box moves focus to the next one when it gets non-blank text or its
 * Completed event fires. Backspace in boxes two to six sends a MessagingCenter message, and the
 * page's own subscriptions turn it into a Focus call on the previous box. The view model is the
 * binding context and raises the OK and Cancel events; Cancel closes the modal page.
 */
namespace AppClient.Views
{
	using System;

	using AppClient.Controls;
	using AppClient.ViewModels;

	using Xamarin.Forms;
	using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VerificationCodePage : ContentPage
    {
        /// <summary>
        /// Kept as a field as well as the binding context so the constructor can hook its OkPressed
        /// and CancelPressed events.
        /// </summary>
        VerificationCodePageViewModel _viewModel;

        /// <summary>
        /// Backspace handlers, one per box; each one after the first sends the focus message for
        /// the box before it, so backspace in box four sends threeFocus.
        /// </summary>
        CustomEntry.BackspaceEventHandler OnBackspaceOneEntry;
        CustomEntry.BackspaceEventHandler OnBackspaceTwoEntry;
        CustomEntry.BackspaceEventHandler OnBackspaceThreeEntry;
        CustomEntry.BackspaceEventHandler OnBackspaceFourEntry;
        CustomEntry.BackspaceEventHandler OnBackspaceFiveEntry;
        CustomEntry.BackspaceEventHandler OnBackspaceSixEntry;

        public VerificationCodePage()
		{
            // Box one is first, so backspace there has nowhere to move focus and the handler does
            // nothing.
            OnBackspaceOneEntry = (sender, e) => { return; };
            // The subscriptions below pass no source filter, so this page's callback runs
            // whichever VerificationCodePage instance is given as the sender.
            OnBackspaceTwoEntry = (sender, e) => { MessagingCenter.Send<VerificationCodePage>(new VerificationCodePage(), "oneFocus"); return; };
            OnBackspaceThreeEntry = (sender, e) => { MessagingCenter.Send<VerificationCodePage>(new VerificationCodePage(), "twoFocus"); return; };
            OnBackspaceFourEntry = (sender, e) => { MessagingCenter.Send<VerificationCodePage>(new VerificationCodePage(), "threeFocus"); return; };
            OnBackspaceFiveEntry = (sender, e) => { MessagingCenter.Send<VerificationCodePage>(new VerificationCodePage(), "fourFocus"); return; };
            OnBackspaceSixEntry = (sender, e) => { MessagingCenter.Send<VerificationCodePage>(new VerificationCodePage(), "fiveFocus"); return; };

            // Must run before the event hookups below, since it creates the named boxes one to six
            // from the XAML.
            InitializeComponent();

            BindingContext = _viewModel = new VerificationCodePageViewModel();

            // Keeps the page's content inside the iOS safe area, clear of regions such as the
            // status bar.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            _viewModel.OkPressed += _viewModel_OkPressed;
            _viewModel.CancelPressed += _viewModel_CancelPressed;

            one.Completed += One_Completed;
            one.OnBackspace += OnBackspaceOneEntry;

            two.Completed += Two_Completed;
            two.OnBackspace += OnBackspaceTwoEntry;

            three.Completed += Three_Completed;
            three.OnBackspace += OnBackspaceThreeEntry;

            four.Completed += Four_Completed;
            four.OnBackspace += OnBackspaceFourEntry;

            five.Completed += Five_Completed;
            five.OnBackspace += OnBackspaceFiveEntry;

            // Box six is last, so it gets no Completed or TextChanged handler and typing there
            // leaves focus in place.
            six.OnBackspace += OnBackspaceSixEntry;

            one.TextChanged += One_TextChanged;
            two.TextChanged += Two_TextChanged;
            three.TextChanged += Three_TextChanged;
            four.TextChanged += Four_TextChanged;
            five.TextChanged += Five_TextChanged;

            // Each message maps to a Focus call on one box; these are the receiving end of the
            // backspace handlers above.
            MessagingCenter.Subscribe<VerificationCodePage>(this, "oneFocus", sender => { oneFocus(); });
            MessagingCenter.Subscribe<VerificationCodePage>(this, "twoFocus", sender => { twoFocus(); });
            MessagingCenter.Subscribe<VerificationCodePage>(this, "threeFocus", sender => { threeFocus(); });
            MessagingCenter.Subscribe<VerificationCodePage>(this, "fourFocus", sender => { fourFocus(); });
            MessagingCenter.Subscribe<VerificationCodePage>(this, "fiveFocus", sender => { fiveFocus(); });
            MessagingCenter.Subscribe<VerificationCodePage>(this, "sixFocus", sender => { sixFocus(); });
        }

        /// <summary>
        /// The non-blank check means a box cleared to empty, as when backspace removes its digit,
        /// keeps focus instead of jumping on; typing 7 into box five moves focus to six.
        /// </summary>
        private void Five_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if(!string.IsNullOrWhiteSpace(text))
            {
                six.Focus();
            }
        }

        private void Four_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (!string.IsNullOrWhiteSpace(text))
            {
                five.Focus();
            }
        }

        private void Three_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (!string.IsNullOrWhiteSpace(text))
            {
                four.Focus();
            }
        }

        private void Two_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (!string.IsNullOrWhiteSpace(text))
            {
                three.Focus();
            }
        }

        private void One_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (!string.IsNullOrWhiteSpace(text))
            {
                two.Focus();
            }
        }

        /// <summary>
        /// Completed fires when the user confirms with the keyboard's return key, a second way to
        /// reach the next box.
        /// </summary>
        private void Five_Completed(object sender, EventArgs e)
        {
            six.Focus();
        }

        private void Four_Completed(object sender, EventArgs e)
        {
            five.Focus();
        }

        private void Three_Completed(object sender, EventArgs e)
        {
            four.Focus();
        }

        private void Two_Completed(object sender, EventArgs e)
        {
            three.Focus();
        }

        private void One_Completed(object sender, EventArgs e)
        {
            two.Focus();
        }

        /// <summary>
        /// Cancel and the re-enter button close the page with PopModalAsync. This assumes the page
        /// was pushed modally. OK leaves it open: the login page closes it once the code is
        /// accepted, and a wrong code's error shows here.
        /// </summary>
        async void _viewModel_CancelPressed(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        void _viewModel_OkPressed(object sender, EventArgs e)
        {
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Targets of the MessagingCenter callbacks set up in the constructor.
        /// </summary>
        void oneFocus() => one.Focus();
        void twoFocus() => two.Focus();
        void threeFocus() => three.Focus();
        void fourFocus() => four.Focus();
        void fiveFocus() => five.Focus();
        void sixFocus() => six.Focus();
    }
}
