/*
 * Builds the app at startup: it registers a component license, overwrites two stored settings, and
 * opens either the main page or the login page depending on whether the user is logged in.
 * Lifecycle events are not handled here; each one sends a MessagingCenter message, and code
 * elsewhere that subscribes to that sender and name does the work.
 */
using System;
using Plugin.CurrentActivity;
using AppClient.Helpers;
using AppClient.Views;
using AppClient.Services;
using Xamarin.Forms;
using Syncfusion.Licensing;

using Xamarin.Facebook.AppEvents;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;


namespace AppClient
{
    public partial class App : Application
    {
        UserService _userService;
        /// <summary>
        /// The UserService is created on first access and reused after that.
        /// </summary>
        UserService userService => _userService ?? (_userService = new UserService());

        private static AppEventsLogger _logger;
        /// <summary>
        /// The logger is static, so it is created once from the app context of the current activity
        /// and shared by all App instances.
        /// </summary>
        public static AppEventsLogger Logger => _logger ?? (_logger = AppEventsLogger.NewLogger(CrossCurrentActivity.Current.AppContext));

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("<SYNCFUSION_LICENSE_KEY>");
            InitializeComponent();
            // Both settings are overwritten every time the app is constructed, so any values
            // stored earlier are reset to 6 and 0 on each launch.
            Settings.Relaunch = 6;
            Settings.DiscountRate = 0;

            if (Settings.IsLoggedIn)
            {
                MainPage = new MainPage();
                // This runs only for a logged-in user. OnStart sends the same message again
                // whatever the login state.
                MessagingCenter.Send("CheckRunningService", "CheckRunningService");
            }
            else
                MainPage = new LoginPage();
        }

        protected override void OnStart()
        {
            Microsoft.AppCenter.AppCenter.Start("android=<APP_CENTER_ANDROID_SECRET>;" + "ios=<APP_CENTER_IOS_SECRET>", typeof(Analytics), typeof(Crashes));
            MessagingCenter.Send("CheckRunningService", "CheckRunningService");
        }

        protected override void OnSleep()
        {
            // Subscribers must match this exact sender, "OnSleep", and message name, "OnSuspend",
            // or they will not receive it.
            MessagingCenter.Send("OnSleep", "OnSuspend");
        }

        protected override void OnResume()
        {
            MessagingCenter.Send("App", "FromResumeCheckFirebase");
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            var isAppUri = uri.Host.EndsWith("evmetra.app", StringComparison.OrdinalIgnoreCase);
        }
    }
}
