/*
 * Code-behind for a personal profile page bound to a PersonalViewModel, where the user edits login
 * name, friendly name, signature, password and avatar. Text fields are edited in an EditDialog
 * popup tagged with an Act code of 0, 1 or 2. MsgCallBack receives updates published under
 * Consts.Message_Personal_Update and refreshes the matching view model property. The avatar is
 * picked, cropped square and uploaded on a worker thread. A successful upload stores the server's
 * returned value in Config.Avatar before the view model is refreshed.
 */
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Code.Models;
using AppClient.ViewModels;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarians.CropImage;
using Xamarians.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalPage : ContentPage
    {
        /// <summary>
        /// Holds the latest media picker result; only EditAvatar_Tapped reads or writes it.
        /// </summary>
        MediaResult result = null;
        Personal.EditDialog editdialog = null;

        /// <summary>
        /// Resolves to null if BindingContext is ever set to another type, so every handler using
        /// ViewModel relies on the constructor's assignment.
        /// </summary>
        PersonalViewModel ViewModel => BindingContext as PersonalViewModel;

        public PersonalPage()
        {
            InitializeComponent();
            BindingContext = new PersonalViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing ties the update listener to the
            // page being shown.
            MessagingCenter.Subscribe<Personal.EditDialog, Tuple<int,object>>(this, Consts.Message_Personal_Update, MsgCallBack);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<Personal.EditDialog, Tuple<int, object>>(this, Consts.Message_Personal_Update);
        }

        private void MsgCallBack(Personal.EditDialog sender, Tuple<int, object> data)
        {
            // Item1 matches the Act codes set in the tap handlers and Item2 is not read. Code 0
            // takes the name from Config. Codes 1 and 2 read the cached operator entry for
            // Config.OperatorID, and if it is absent the view model is left as is. Any other code
            // does nothing.
            if (data.Item1 == 0)
            {
                ViewModel.OperatorName = Config.OperatorName;
            }
            else if (data.Item1 == 1)
            {
                DummyOperatorItem item = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(Config.OperatorID);
                if (item != null)
                {
                    ViewModel.FriendlyName = item.friendlyname;
                }
            }
            else if (data.Item1 == 2)
            {
                DummyOperatorItem item = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(Config.OperatorID);
                if (item != null)
                {
                    ViewModel.Signature = item.signature;
                }
            }
        }

        private async void EditAvatar_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Each stage runs only if the previous one succeeded. A cancelled pick or crop
                // stops silently, only a failed upload shows a toast, and exceptions are only
                // logged.
                result = await MediaService.Instance.OpenMediaPickerAsync(MediaType.Image);
                if (result.IsSuccess)
                {
                    CropResult cropresult = await CropImageService.Instance.CropImage(result.FilePath, CropRatioType.Square);
                    if (cropresult.IsSuccess)
                    {
                        var changeresult = await ChangeAvatar(cropresult.FilePath);
                        if (changeresult.Item1)
                        {
                            // Config is updated before UpdateAvatar so the view model can read the
                            // new value from it.
                            Config.Avatar=changeresult.Item2;
                            ViewModel.UpdateAvatar();
                        }
                        else
                        {
                            DependencyService.Get<IToast>().ShortAlert(Res.Main.String59);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.Log("PersonalPage-EditAvatar_Tapped:" + exc);
            }
            
        }

        private async Task<Tuple<bool,string>> ChangeAvatar(string filename)
        {
            // Task.Run keeps the synchronous HttpGetData call off the UI thread.
            return await Task.Run(() => 
            {
                // The Ticks value makes every request URL unique.
                string url = Config.ServerURL + "API/Client/setting.ashx?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

                string result = RequestCommon.HttpGetData(url, "editavatar", filename);

                bool status = false;
                JObject json = null;
                string msg = string.Empty;

                // The exact text "connect err" marks a failed connection; in that case status
                // stays false and no JSON is parsed.
                if (string.Compare("connect err", result) != 0)
                {
                    json = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(json["IsError"]))
                    {
                        status = true;
                    }
                    else
                    {
                        msg = CheckData.Check_String(json["Msg"]);
                    }
                }

                if (status)
                {
                    // On success the Msg field carries the new avatar value rather than a message;
                    // on error it holds error text and the caller gets an empty string.
                    filename = json["Msg"].ToString();
                    return Tuple.Create(true, filename);
                }
                else
                {
                    return Tuple.Create(false, string.Empty);
                }
            });
        }

        private async void EditLoginName_Tapped(object sender, EventArgs e)
        {
            editdialog = new Personal.EditDialog();
            editdialog.DialogTitle = Res.Main.String60;
            editdialog.InputPlaceholder = Res.Main.String61;
            // Act 0 routes the dialog's result to the login name branch of MsgCallBack; the other
            // handlers use 1 for friendly name and 2 for signature.
            editdialog.Act = 0;
            editdialog.InputText = ViewModel.OperatorName;
            await Navigation.PushPopupAsync(editdialog);
        }

        private async void EditFriendlyName_Tapped(object sender, EventArgs e)
        {
            editdialog = new Personal.EditDialog();
            editdialog.DialogTitle = Res.Main.String62;
            editdialog.InputPlaceholder = Res.Main.String61;
            editdialog.Act = 1;
            editdialog.InputText = ViewModel.FriendlyName;
            await Navigation.PushPopupAsync(editdialog);
        }

        private async void EditSignature_Tapped(object sender, EventArgs e)
        {
            editdialog = new Personal.EditDialog();
            editdialog.DialogTitle = Res.Main.String63;
            editdialog.InputPlaceholder = Res.Main.String61;
            editdialog.Act = 2;
            editdialog.InputText = ViewModel.Signature;
            await Navigation.PushPopupAsync(editdialog);
        }

        private async void EditPassword_Tapped(object sender, EventArgs e)
        {
            // The password editor is a full page pushed on the navigation stack, not a popup, so
            // its result never passes through MsgCallBack.
            await Navigation.PushAsync(new Personal.EditPassword());
        }
    }
}
