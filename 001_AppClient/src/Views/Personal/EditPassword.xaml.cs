/*
 * Changes the signed-in account's password from a Xamarin.Forms page. OnEdit validates the three
 * entry fields in order and stops with a toast at the first problem. It then calls UpdatePassword
 * on a background task, which posts both passwords to the server's setting handler and reduces the
 * JSON reply to a success flag plus the server message. On success it updates Config.ClientPWD,
 * leaves the page and confirms with a toast.
 */
using AppClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppClient.Views.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPassword : ContentPage
    {
        public EditPassword()
        {
            InitializeComponent();
        }

        async void OnEdit(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(oldpassword.Text)) {
                    oldpassword.Focus();
                    DependencyService.Get<Code.IToast>().ShortAlert(Res.Main.String64);
                    return;
                }

                if (string.IsNullOrEmpty(newpassword.Text))
                {
                    newpassword.Focus();
                    DependencyService.Get<Code.IToast>().ShortAlert(Res.Main.String64);
                    return;
                }
                if (string.IsNullOrEmpty(confirmpassword.Text))
                {
                    confirmpassword.Focus();
                    DependencyService.Get<Code.IToast>().ShortAlert(Res.Main.String64);
                    return;
                }
                // Both sides are trimmed before comparing, so "abc " matches "abc"; the trimmed
                // values are also the ones sent, so surrounding spaces never reach the server.
                if (string.Compare(newpassword.Text.Trim(), confirmpassword.Text.Trim())!=0) {
                    DependencyService.Get<Code.IToast>().ShortAlert(Res.Main.String65);
                    return;
                }
                string oldpwd = oldpassword.Text.Trim();
                string newpwd = newpassword.Text.Trim();
                // Only the new password goes through VerifyPassword; the old one merely has to be
                // non-empty.
                if (!CheckData.VerifyPassword(newpwd))
                {
                    DependencyService.Get<Code.IToast>().ShortAlert(Res.Main.String66);
                    return;
                }
                var Result = await UpdatePassword(oldpwd, newpwd);
                if (!Result.Item1)
                {
                    string tip = Res.Main.String59;
                    // A server message of exactly "pwd error" selects String67; any other failure,
                    // including a lost connection, keeps String59.
                    if (string.Compare(Result.Item2, "pwd error") == 0) {
                        tip = Res.Main.String67;
                    }
                    DependencyService.Get<Code.IToast>().ShortAlert(tip);
                    return;
                }
                // The login page and AutoLogin send ClientPWD as the hashed password: it takes the new one.
                Code.Config.ClientPWD = Encryption.Encrypt32Bit(newpwd);

                // The page is popped before the toast, so the confirmation appears over the
                // previous page.
                await Navigation.PopAsync();
                DependencyService.Get<Code.IToast>().ShortAlert(Res.Main.String68);
            }
            catch (Exception ex)
            {
                // Failures here, such as a reply that is not JSON, are only logged and the user
                // gets no toast.
                LogHelper.Log("EditPassword-OnEdit:" + ex.ToString());
            }
        }

        private async Task<Tuple<bool, string>> UpdatePassword(string oldpwd,string newpwd)
        {
            return await Task.Run(() =>
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("oldpwd", oldpwd);
                dic.Add("newpwd", newpwd);
                // The tick count makes every request URL distinct.
                string URI = Code.Config.ServerURL + "API/Client/setting.ashx?accountid=" + Code.Config.AccountID + "&_t=" + DateTime.Now.Ticks;
                var result = Code.RequestCommon.HttpGetData(URI, "editpwd", dic);

                bool success = false;
                JObject model = null;
                string info = string.Empty;
                // "connect err" is the request helper's failure marker; info then stays empty and
                // the caller shows its general tip.
                if (string.Compare("connect err", result) != 0)
                {
                    model = JsonConvert.DeserializeObject(result) as JObject;
                    // IsError false counts as success; otherwise Msg is returned for the caller to
                    // inspect.
                    if (!CheckData.Check_Bool(model["IsError"]))
                    {
                        success = true;
                    }
                    else {
                        info = CheckData.Check_String(model["Msg"]);
                    }
                }
                if (success) {
                    return Tuple.Create<bool, string>(true, string.Empty);
                }
                return Tuple.Create<bool, string>(false, info);
            });
        }
    }
}
