/*
 * Shows and edits the client's name, last name and email, which live in Settings rather than in
 * this object. The page toggles between view and edit mode through ItemTextEnable, whose setter
 * also sets the button text. OnSaveCommand sends the Settings values to UserService.UpdateUser,
 * then refreshes Settings from the server in GetUserInfo and replaces the main page.
 */
using AppClient.Helpers;
using AppClient.Models;
using AppClient.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppClient.ViewModels
{
    public class MyProfileViewModel : BaseViewModel
    {
        private readonly UserService userService;

        /// <summary>
        /// These properties read and write Settings directly and raise no change notification, so
        /// bound views pick up new values only when they read them again.
        /// </summary>
        public string UserName
        {
            get { return Helpers.Settings.UserName; }
            set { Helpers.Settings.UserName = value; }
        }

        public string UserLastName
        {
            get { return Helpers.Settings.UserLastName; }
            set { Helpers.Settings.UserLastName = value; }
        }

        public string UserEmail
        {
            get { return Helpers.Settings.UserEmail; }
            set { Helpers.Settings.UserEmail = value; }
        }

        private string _userPhone { get; set; }
        public string UserPhoneNumber
        {
            get { return Helpers.Settings.UserPhoneNumber; }
            set { Helpers.Settings.UserPhoneNumber = value; }
        }

        private string _itemText { get; set; }
        public string ItemText
        {
            get { return _itemText; }
            set { _itemText = value; OnPropertyChanged("ItemText"); }
        }

        private bool _itemTextEnable { get; set; }
        public bool ItemTextEnable
        {
            get { return _itemTextEnable; }
            // True shows the save label and false the edit label, so ItemText always follows the
            // mode.
            set { _itemTextEnable = value; ItemText = _itemTextEnable ? "Guardar" : "Editar"; OnPropertyChanged("ItemTextEnable"); }
        }

        public ICommand SaveProfileCommand { get; set; }

        public MyProfileViewModel()
        {
            userService = new UserService();
            SaveProfileCommand = new Command(OnSaveCommand);
            ItemText = "Editar";
            // Runs after the line above, so the page starts in edit mode with the save label.
            ItemTextEnable = true;
        }

        /// <summary>
        /// Called without being awaited, so it may finish after the main page has been replaced;
        /// null fields are stored as empty strings and the photo comes from the user's picture
        /// field.
        /// </summary>
        private async void GetUserInfo()
        {
            var user = await userService.UserInfo(Settings.ClientId);
            Settings.IsFirstRun = false;
            var userName = string.IsNullOrEmpty(user.name) ? "" : user.name;
            Settings.UserName = userName;
            UserName = userName;
            var userLastName = string.IsNullOrEmpty(user.lastname) ? "" : user.lastname;
            Settings.UserLastName = userLastName;
            UserLastName = userLastName;
            var userMail = string.IsNullOrEmpty(user.email) ? "" : user.email;
            Settings.UserEmail = userMail;
            UserEmail = userMail;
            Helpers.Settings.UserPhoto = string.IsNullOrEmpty(user.picture) ? "" : user.picture;
            var userPhoneNumber = string.IsNullOrEmpty(user.phoneNumber) ? "" : user.phoneNumber;
            Settings.UserPhoneNumber = userPhoneNumber;
            UserPhoneNumber = userPhoneNumber;
        }

        public async void OnSaveCommand()
        {
            // Only saves in edit mode; every tap ends by flipping the mode, even when the user
            // cancels, except a save that fails.
            if (ItemTextEnable)
            {
                var res = await ToastDialogsHelper.ShowConfirmDialog("Datos", "¿Está seguro de guardar los cambios?");
                if (res)
                {

                    // If a save is already running, this tap returns before the mode flip at the
                    // end.
                    if (IsBusy)
                        return;

                    IsBusy = true;
                    ToastDialogsHelper.Loading(IsBusy);

                    // Values come from Settings, which the bound properties write to; the phone
                    // number is not part of the update.
                    var userModel = new UserModel()
                    {
                        _id = Settings.ClientId,
                        name = Settings.UserName,
                        lastname = Settings.UserLastName,
                        email = Settings.UserEmail
                    };

                    var saved = await userService.UpdateUser(userModel);
                    if (!saved)
                    {
                        // Not saved: the page stays in edit mode, so the user can try again.
                        IsBusy = false;
                        ToastDialogsHelper.Loading(IsBusy);
                        ToastDialogsHelper.ShowToast("Datos no guardados");
                        return;
                    }

                    // Reached only after a successful update.
                    App.Logger.LogEvent("fb_mobile_complete_registration");

                    IsBusy = false;
                    GetUserInfo();
                    ToastDialogsHelper.Loading(IsBusy);
                    ToastDialogsHelper.ShowToast("Datos guardados exitosamente");
                    Application.Current.MainPage = new AppClient.Views.MainPage();
                }
                else
                {
                    ToastDialogsHelper.ShowToast("Datos no guardados");
                }
            }
            ItemTextEnable = !ItemTextEnable;
        }
    }
}
