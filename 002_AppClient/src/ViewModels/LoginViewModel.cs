/*
 * Drives phone-number sign-in through Firebase Auth and stores the signed-in user's data in
 * Settings. Login sends the number with the country prefix; when Firebase returns a credential at
 * once it signs in and raises GoToMyProfile, otherwise it keeps the verification id and raises
 * GoToVerificationCodePage. The code typed on that page arrives through the MessagingCenter
 * subscription made in the constructor and runs CheckVerificationCode with the id stored by Login,
 * so Login must run first. A successful code check fills the profile settings, registers new
 * users, drops the subscription and raises GoToMyProfile.
 */
using System;
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using Plugin.FirebaseAuth;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly UserService userService;
        private string _phoneNumber { get; set; }
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; OnPropertyChanged("PhoneNumber"); }
        }

        private string _backgroundColorSendCodeBtn { get; set; }
        public string BackgroundColorSendCodeBtn
        {
            get { return _backgroundColorSendCodeBtn; }
            // The stored color depends only on AcceptedTOS: the first color when the terms are
            // accepted, the second otherwise. The assigned value is replaced at once, so any
            // string, such as the one AcceptedTOS passes, only triggers the recompute.
            set { _backgroundColorSendCodeBtn = value; _backgroundColorSendCodeBtn = AcceptedTOS ? "#95d600" : "#a8a8a8"; OnPropertyChanged("BackgroundColorSendCodeBtn"); }
        }

        private string _verificationCode { get; set; }
        public string VerificationCode
        {
            get { return _verificationCode; }
            set { _verificationCode = value; OnPropertyChanged("VerificationCode"); }
        }

        public string _verificationCodeId { get; set; }
        public string VerificationCodeId
        {
            get { return _verificationCodeId; }
            set { _verificationCodeId = value; OnPropertyChanged("VerificationCodeId"); }
        }

        private bool _acceptedTOS { get; set; }
        public bool AcceptedTOS
        {
            get { return _acceptedTOS; }
            // Setting this also recomputes the send-code button color through
            // BackgroundColorSendCodeBtn, so the two stay in step.
            set { _acceptedTOS = value; BackgroundColorSendCodeBtn = "newColor"; OnPropertyChanged("AcceptedTOS"); }
        }

        public Command SignInCommand { get; set; }
        /// <summary>
        /// Prefix put in front of the typed number, so a typed number N is sent as "+56" followed
        /// by N; the same full number is saved for new users.
        /// </summary>
        private string ChileanPhoneCode = "+56";

        public event EventHandler GoToVerificationCodePage;
        public event EventHandler GoToHome;
        public event EventHandler GoToMyProfile;
        public event EventHandler GoToTOS;

        public LoginViewModel()
        {
            PhoneNumber = "";
            SignInCommand = new Command(Login);
            userService = new UserService();
            // Assigning false here runs the AcceptedTOS setter, which gives the button its initial
            // color.
            AcceptedTOS = false;
            // The subscription stays active until a code check succeeds, so a rejected code can be
            // followed by another one sent from the verification page.
            MessagingCenter.Subscribe<VerificationCodePageViewModel, string>(this, "verificationCode", (sender, args) =>
            {
                VerificationCode = args;
                CheckVerificationCode();
            });
        }

        /// <summary>
        /// async void: callers cannot await it; a failure clears IsBusy and says so in a toast.
        /// </summary>
        public async void Login()
        {
            try
            {
                IsBusy = true;
                // The result holds either a ready credential, when the number is verified without
                // a typed code, or only a verification id for the code step; a null id is stored
                // as an empty string.
                var verified = await CrossFirebaseAuth.Current.PhoneAuthProvider.VerifyPhoneNumberAsync(CrossFirebaseAuth.Current.Instance, ChileanPhoneCode + PhoneNumber);
                VerificationCodeId = verified.VerificationId ?? "";
                if (verified.Credential != null)
                {
                    // This direct path sets the id, token and logged-in flag but does not fill the
                    // name, email or photo settings that CheckVerificationCode writes.
                    var signInResult = await CrossFirebaseAuth.Current.Instance.SignInWithCredentialAsync(verified.Credential);
                    Helpers.Settings.ClientId = signInResult.User.Uid;
                    Helpers.Settings.AccessToken = await signInResult.User.GetIdTokenAsync(false);
                    Helpers.Settings.IsLoggedIn = true;
                    var user = await userService.UserInfo(Helpers.Settings.ClientId);
                    IsBusy = false;

                    GoToMyProfile?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    IsBusy = false;
                    VerificationCodePage();
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ToastDialogsHelper.ShowToast("Error al enviar el código, revisa tu número y vuelve a intentarlo.");
            }
        }

        public void VerificationCodePage()
        {
            GoToVerificationCodePage?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs from the MessagingCenter handler with VerificationCode already set, pairing that
        /// code with the VerificationCodeId stored by Login to build the credential. A null code
        /// skips everything except clearing IsBusy.
        /// </summary>
        public async void CheckVerificationCode()
        {
            IsBusy = true;
            if (VerificationCode != null)
            {
                try
                {
                    var credential = CrossFirebaseAuth.Current.PhoneAuthProvider.GetCredential(CrossFirebaseAuth.Current.Instance, VerificationCodeId, VerificationCode);
                    var result = await CrossFirebaseAuth.Current.Instance.SignInWithCredentialAsync(credential);
                    if (result != null)
                    {
                        Helpers.Settings.ClientId = result.User.Uid;
                        Helpers.Settings.AccessToken = await result.User.GetIdTokenAsync(false);

                        var user = await userService.UserInfo(result.User.Uid);
                        // A user whose name, last name, email and photo are all empty counts as
                        // new: IsFirstRun is set and a record with the full phone number and empty
                        // fields goes to RegisterNewUser.
                        if (IsNewUser(user))
                        {
                            Helpers.Settings.IsFirstRun = true;
                            var userUpdated = new UserModel()
                            {
                                _id = user._id,
                                phoneNumber = ChileanPhoneCode+PhoneNumber,
                                name = "",
                                lastname = "",
                                email = ""
                            };
                            var newuser = await userService.RegisterNewUser(userUpdated);
                        }
                        else
                        {
                            Helpers.Settings.IsFirstRun = false;
                        }

                        // These values come from the user fetched before registration, so a new
                        // user gets empty strings here; null fields are also stored as empty
                        // strings.
                        Helpers.Settings.UserName = string.IsNullOrEmpty(user.name) ? "" : user.name;
                        Helpers.Settings.UserLastName = string.IsNullOrEmpty(user.lastname) ? "" : user.lastname;
                        Helpers.Settings.UserEmail = string.IsNullOrEmpty(user.email) ? "" : user.email;
                        Helpers.Settings.UserPhoto = string.IsNullOrEmpty(user.base64) ? "" : user.base64;
                        Helpers.Settings.UserPhoneNumber = string.IsNullOrEmpty(user.phoneNumber) ? "" : user.phoneNumber;

                        // The device token is sent only when one is already stored.
                        if (!string.IsNullOrWhiteSpace(Helpers.Settings.DeviceToken))
                        {
                            userService.RegisterDevice(Helpers.Settings.DeviceToken);
                        }

                        Helpers.Settings.IsLoggedIn = true;
                        // Signed in: this page's model must not take the codes of a later login.
                        MessagingCenter.Unsubscribe<VerificationCodePageViewModel, string>(this, "verificationCode");

                        GoToMyProfile?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    // On failure the subscription is kept, so a new code from the verification
                    // page can retry; IsBusy is cleared below in either case.
                    ToastDialogsHelper.ShowToast("Error al verificar el código, solicita otro y vuelve a intentarlo.");
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// True only when all four profile fields are null or empty; a stored phone number alone
        /// still counts as new.
        /// </summary>
        private bool IsNewUser(UserModel user)
        {
            return string.IsNullOrEmpty(user.name) && string.IsNullOrEmpty(user.lastname) && string.IsNullOrEmpty(user.email) && string.IsNullOrEmpty(user.base64);
        }
    }
}
