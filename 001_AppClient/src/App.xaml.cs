/*
 * Chooses the start page from Config.RunState, listens for sync error messages sent by SynchData,
 * and reacts to them by stopping AppGlobal, showing a toast and, where needed, replacing the root
 * page. RunState works as shared state: 0 leads to the login page, and the error handler sets 2 to
 * mark a stopped session, which OnResume reads to rebuild the root page. IsInBackgrounded, set by
 * OnSleep and OnResume, decides whether the error handler may change navigation or try to
 * reconnect.
 */
using System;
using AppClient.Code;
using AppClient.Code.Common;
using AppClient.Res;
using AppClient.Views;
using Xamarin.Forms;

namespace AppClient
{
    public partial class App : Application
    {
        /// <summary>
        /// True between OnSleep and OnResume, and read by the error handler.
        /// </summary>
        public static bool IsInBackgrounded { get; private set; }
       
        public App()
        {
            MessagingCenter.Unsubscribe<SynchData, string>(this, Consts.Message_Synch_Error);

            // Replaces the stored key with its decrypted form before any page is built.
            Config.EncryptKey = Encryption.Decrypt("<ENCRYPTION_KEY>", Config.EncryptKey);
            
            InitializeComponent();

            // Any RunState other than 0, including 2, opens the main page.
            if (Config.RunState == 0)
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                MainPage = new NavigationPage(new Pages.MainPage());
            }

            // Subscribed last, so errors are only handled once MainPage exists.
            MessagingCenter.Subscribe<SynchData, string>(this, Consts.Message_Synch_Error, Error_CallBack);
        }

        /// <summary>
        /// Every non-empty error first sets RunState to 2 and stops AppGlobal. The later branches
        /// may then override that state or the message.
        /// </summary>
        void Error_CallBack(SynchData sender, string error)
        {
            try
            {
                if (string.IsNullOrEmpty(error)) return;

                Config.RunState = 2;

                AppGlobal.Stop();

                // A failed automatic login only shows a toast and leaves RunState at 2.
                if (string.Compare(error, "autologinfail") == 0)
                {
                    DependencyService.Get<IToast>().ShortAlert("自动建立连接失败，请重新登录！");
                    return;
                }

                if (string.Compare(error, "repeat log") == 0)
                {
                    // Resetting to 0 sends the user to login now, or on the next resume if the app
                    // is in the background.
                    Config.RunState = 0;
                    DependencyService.Get<IToast>().ShortAlert(Main.String12);

                    if (!IsInBackgrounded)
                    {
                        MainPage.Navigation.PopToRootAsync();
                        MainPage = new NavigationPage(new LoginPage());
                    }

                    return;
                }

                // Default message for every error not handled above.
                var msg = "您已下线，请重新登录！";
                if (string.Compare(error, "not login") == 0)
                {
                    if (!IsInBackgrounded)
                    {
                        msg = "连接已断开，正在尝试重新建立连接...";
                        // Reconnection is only tried in the foreground. In the background only a
                        // network warning is shown.
                        SynchData.Instance.AutoLogin();
                    }
                    else
                    {
                        msg = "抱歉，网络异常，可能无法正常连接服务器！";
                    }
                }
                else if (string.Compare(error, "connect error") == 0 ||
                    string.Compare(error, "server reset") == 0 ||
                    string.Compare(error, "parm error") == 0 ||
                    string.Compare(error, "server error") == 0 ||
                    string.Compare(error, "expired error") == 0 ||
                    string.Compare(error, "operatorid error") == 0)
                {

                }

                DependencyService.Get<IToast>().ShortAlert(msg);
            }
            catch (Exception ex)
            {
                LogHelper.Log("ChatsPage-Error_CallBack:" + ex.ToString());
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            IsInBackgrounded = true;
        }

        protected override void OnResume()
        {
            // Handle when your app resumes

            try
            {
                IsInBackgrounded = false;

                var nav = MainPage as NavigationPage;
                // Already on the login page, so there is nothing to rebuild.
                if (nav != null && nav.CurrentPage is LoginPage)
                {
                    return;
                }

                if (Config.RunState == 0)
                {
                    MainPage.Navigation.PopToRootAsync();
                    MainPage = new NavigationPage(new LoginPage());
                }
                else if (Config.RunState == 2)
                {
                    MainPage.Navigation.PopToRootAsync();
                    MainPage = new NavigationPage(new Pages.MainPage());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("ChatsPage-OnResume:" + ex.ToString());
            }
        }
    }
}
