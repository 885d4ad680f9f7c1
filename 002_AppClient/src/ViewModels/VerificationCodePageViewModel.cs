/*
 * Collects a six-character verification code typed into six separate fields. OK publishes the
 * joined code on "verificationCode" and raises OkPressed, but only when every field holds
 * non-blank text; otherwise it shows a toast. Cancel publishes an empty string on the same message
 * and raises CancelPressed.
 */
using System;
using AppClient.Helpers;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class VerificationCodePageViewModel : BaseViewModel
    {
        public event EventHandler OkPressed;
        public event EventHandler CancelPressed;

        /// <summary>
        /// This is plain concatenation, so a null field adds nothing. For example, "1", "2" and
        /// four nulls give "12".
        /// </summary>
        public string VerificationCode => one + two + three + four + five + six;

        public string one {  get; set; } 
        public string two {  get; set; }
        public string three {  get; set; } 
        public string four {  get; set; }
        public string five {  get; set; } 
        public string six {  get; set; }
        // Command
        
        public Command OKCommand { get; set; }
        
        public Command CancelCommand { get; set; }

        public bool IsOK
        {
            get
            {
                // Each of the six fields must hold non-whitespace text. A field holding only a
                // space fails.
                return !string.IsNullOrWhiteSpace(one)
                       && !string.IsNullOrWhiteSpace(two)
                       && !string.IsNullOrWhiteSpace(three)
                       && !string.IsNullOrWhiteSpace(four)
                       && !string.IsNullOrWhiteSpace(five)
                       && !string.IsNullOrWhiteSpace(six);
            }
        }

        public VerificationCodePageViewModel()
        {
            OKCommand = new Command(OnOKCommand);
            CancelCommand = new Command(OnCancelCommand);
        }

        public void OnOKCommand()
        {
            if (!string.IsNullOrWhiteSpace(VerificationCode) && IsOK)
            {
                // The message is sent before OkPressed is raised, so MessagingCenter subscribers
                // get the code before the event handlers run.
                MessagingCenter.Send(this, "verificationCode", VerificationCode);
                OkPressed?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                ToastDialogsHelper.ShowToast("El código no puede estar vacío o incompleto");
            }
        }

        public void OnCancelCommand()
        {
            // Cancel publishes an empty code, so subscribers must read "" as a cancellation.
            MessagingCenter.Send(this, "verificationCode", "");
            CancelPressed?.Invoke(this, EventArgs.Empty);
        }

    }
}
